// Stand-in for UNET's NetworkClient, ClientScene and NetworkTransport (the engine is not available here):
// Connect(address) reaches a server listening in this same process when the address is this machine (localhost,
// 127.0.0.1, ::1, ::ffff:127.0.0.1, the machine's name or one of its addresses); otherwise nobody ever answers and
// no callback fires. Clients see the server's own GameObjects; the first connected client is "this process's"
// client (its player is the local player); clients of other copies of the game (OtherGame.Join) are not in
// allClients. Times are the engine clock in milliseconds.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        internal const int None = 0, Connecting = 1, Open = 2, Disconnected = 3;
        static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();
        static bool s_IsActive;
        readonly Dictionary<short, NetworkMessageDelegate> m_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        NetworkConnection m_Connection;
        internal int state;
        internal readonly bool other;   // a client of another copy of the game on this machine
        internal readonly List<KeyValuePair<short, byte[]>> received = new List<KeyValuePair<short, byte[]>>();

        public static List<NetworkClient> allClients { get { return s_Clients; } }
        public static bool active { get { return s_IsActive; } }
        public NetworkConnection connection { get { return m_Connection; } }
        public bool isConnected { get { return state == Open; } }

        public NetworkClient() { s_Clients.Add(this); }
        internal NetworkClient(bool otherGame) { other = otherGame; }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { m_Handlers[msgType] = handler; }

        public void Connect(string serverIp, int serverPort)
        {
            if (!other) s_IsActive = true;
            m_Connection = new NetworkConnection { client = this, address = serverIp, hostId = 0 };
            state = Connecting;
            if (Loopback.IsThisMachine(serverIp)) Loopback.Post(() => NetworkServer.AcceptRemote(this, serverPort));
        }
        internal void ConnectLocal()
        {
            s_IsActive = true;
            m_Connection = new NetworkConnection { client = this, address = "localServer", connectionId = 0, local = true, connected = true };
            state = Open;
            NetworkServer.AddLocalClient(m_Connection);
            Loopback.Post(Connected);
        }
        internal void Connected() { if (state == Open) Invoke(MsgType.Connect, new byte[0]); }
        internal void Dropped()
        {
            if (state != Connecting && state != Open) return;
            state = Disconnected;
            m_Connection.connected = false;
            if (!other) ClientScene.HandleClientDisconnect(m_Connection);
            Invoke(MsgType.Disconnect, new byte[0]);
        }
        internal void Deliver(short msgType, byte[] bytes) { if (state == Open) Invoke(msgType, bytes); }
        // This process's client runs the player's own code; another copy's client keeps what it has no handler for, unread.
        void Invoke(short msgType, byte[] bytes)
        {
            if (other) { received.Add(new KeyValuePair<short, byte[]>(msgType, bytes)); if (m_Handlers.ContainsKey(msgType)) Loopback.Invoke(m_Handlers, m_Connection, msgType, bytes); }
            else OtherGame.AsPlayer(() => Loopback.Invoke(m_Handlers, m_Connection, msgType, bytes));
        }

        public bool Send(short msgType, MessageBase msg)
        {
            if (state != Open || m_Connection == null) { Debug.LogError("NetworkClient Send when not connected to a server"); return false; }
            return m_Connection.Send(msgType, msg);
        }
        public void Disconnect()
        {
            ClientScene.HandleClientDisconnect(m_Connection);
            if (m_Connection != null) { m_Connection.Disconnect(); m_Connection = null; }
            state = Disconnected;
        }
        public void Shutdown()
        {
            if (m_Connection != null) Disconnect();
            s_Clients.Remove(this);
            if (s_Clients.Count == 0) { s_IsActive = false; NetworkServer.CleanupIfStopped(); }
        }
        public static void ShutdownAll()
        {
            while (s_Clients.Count != 0) s_Clients[0].Shutdown();
            s_IsActive = false;
            ClientScene.Shutdown();
            NetworkServer.CleanupIfStopped();
        }

        internal static NetworkClient primary { get { return s_Clients.FirstOrDefault(c => c.state == Open); } }
        internal static bool IsPrimary(NetworkConnection clientEnd) { return clientEnd != null && clientEnd.client != null && clientEnd.client == primary; }

        // The server made uv this connection's player (UNET's Owner message).
        internal static void Owner(NetworkConnection clientEnd, NetworkIdentity uv, short id)
        {
            if (uv == null || clientEnd.client == null || clientEnd.client.state != Open) return;
            if (clientEnd.GetPlayerController(id, out var old) && old.unetView != null && old.unetView != uv) old.unetView.SetNotLocalPlayer();
            clientEnd.SetPlayerController(new PlayerController(uv.gameObject, id));
            if (IsPrimary(clientEnd)) OtherGame.AsPlayer(() => uv.SetLocalPlayer(clientEnd));
        }
    }

    public class ClientScene
    {
        static NetworkConnection s_ReadyConnection;
        static readonly List<PlayerController> s_None = new List<PlayerController>();

        public static List<PlayerController> localPlayers { get { return NetworkClient.primary?.connection?.playerControllers ?? s_None; } }
        public static bool ready { get { return s_ReadyConnection != null && s_ReadyConnection.isReady; } }
        /// <summary>
        /// Each read builds a new dictionary from the server's table, keeping only objects a client
        /// was shown. UNET hands out its live table, so adding or removing entries in this one
        /// changes nothing.
        /// </summary>
        public static Dictionary<NetworkInstanceId, NetworkIdentity> objects
        {
            get { return NetworkServer.objects.Where(kv => kv.Value != null && kv.Value.clientStarted).ToDictionary(kv => kv.Key, kv => kv.Value); }
        }
        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            return NetworkServer.objects.TryGetValue(netId, out var uv) && uv != null && uv.clientStarted ? uv.gameObject : null;
        }

        public static bool Ready(NetworkConnection conn)
        {
            if (conn == null) { Debug.LogError("Ready() called with invalid connection object: conn=null"); return false; }
            // Only this connection's own flag is checked, so a second connection can also be made
            // ready. In UNET readiness is one flag for the whole client scene, and a second Ready
            // is refused.
            if (conn.isReady) { Debug.LogError("A connection has already been set as ready. There can only be one."); return false; }
            s_ReadyConnection = conn;
            conn.isReady = true;
            conn.Send(MsgType.Ready, new EmptyMessage());
            return true;
        }
        public static bool AddPlayer(short playerControllerId) { return AddPlayer(null, playerControllerId); }
        /// <summary>
        /// No upper bound on the id is checked here, while UNET rejects ids above 32. A readyConn
        /// passed in is used only for this send. UNET makes it the ready connection the first time.
        /// </summary>
        public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId)
        {
            if (playerControllerId < 0) { Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " is negative"); return false; }
            var conn = readyConn ?? s_ReadyConnection;
            if (conn == null) { Debug.LogError("Must call AddPlayer() with a connection the first time to become ready."); return false; }
            if (conn.GetPlayerController(playerControllerId, out var pc) && pc.gameObject != null) { Debug.LogWarning("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " already in use."); return false; }
            return conn.Send(MsgType.AddPlayer, new AddPlayerMessage { playerControllerId = playerControllerId });
        }

        internal static void SetNotReady(NetworkConnection conn) { if (conn != null) conn.isReady = false; }
        internal static void HandleClientDisconnect(NetworkConnection conn)
        {
            if (conn != null) conn.isReady = false;
            if (s_ReadyConnection == conn) s_ReadyConnection = null;
        }
        internal static void Shutdown() { s_ReadyConnection = null; }
    }

    public static class NetworkTransport
    {
        public static int GetNetworkTimestamp() { return (int)(Time.realtimeSinceStartup * 1000f); }
        /// <summary>
        /// hostId and connectionId are ignored and error is always 0. Every end shares the one
        /// clock, so the delay is now minus remoteTime, floored at zero; for example, 5000 and 4930
        /// give 70.
        /// </summary>
        public static int GetRemoteDelayTimeMS(int hostId, int connectionId, int remoteTime, out byte error)
        {
            error = 0;
            return Math.Max(0, GetNetworkTimestamp() - remoteTime);
        }
    }
}
