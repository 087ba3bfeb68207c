// Stand-in for UNET's NetworkConnection and PlayerController (the engine is not available here): a connection is
// one end of an in-process pair (the server's end and the client's end); Send writes the message to bytes and
// queues it for the other end, and the queue is delivered at the start of the next frame (Engine.BeforeUpdate),
// like a network. No sockets, no channels, no loss.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using UnityEngine.StandIn;

namespace UnityEngine.Networking
{
    public class PlayerController
    {
        public short playerControllerId = -1;
        public NetworkIdentity unetView;
        public GameObject gameObject;
        public PlayerController() { }
        internal PlayerController(GameObject go, short id) { gameObject = go; unetView = go.GetComponent<NetworkIdentity>(); playerControllerId = id; }
        public bool IsValid { get { return playerControllerId != -1; } }
    }

    public class NetworkConnection
    {
        public int hostId = -1;
        public int connectionId = -1;
        public bool isReady;
        public string address;
        readonly List<PlayerController> m_PlayerControllers = new List<PlayerController>();
        readonly HashSet<NetworkInstanceId> m_ClientOwnedObjects = new HashSet<NetworkInstanceId>();

        internal NetworkConnection peer;      // the other end of the pair
        internal NetworkClient client;        // set on a client's end
        internal bool connected, local;

        public List<PlayerController> playerControllers { get { return m_PlayerControllers; } }
        internal HashSet<NetworkInstanceId> clientOwnedObjects { get { return m_ClientOwnedObjects; } }
        public bool isConnected { get { return connected; } }

        /// <summary>
        /// Only Send exists here. UNET's connection also has SendByChannel, SendUnreliable and
        /// SendBytes.
        /// </summary>
        public virtual bool Send(short msgType, MessageBase msg)
        {
            if (!connected) { Debug.LogError("NetworkConnection:Send to a closed connection " + connectionId); return false; }
            var w = new NetworkWriter();
            msg.Serialize(w);
            byte[] bytes = w.ToArray();
            var to = peer;
            if (client != null) Loopback.Post(() => NetworkServer.Deliver(to, msgType, bytes));
            else Loopback.Post(() => { if (to.client != null) to.client.Deliver(msgType, bytes); });
            return true;
        }

        // The server's end: both ends hear of it next frame (OnServerDisconnect and OnClientDisconnect).
        // A client's end: only the server hears of it.
        public void Disconnect()
        {
            if (!connected && (client == null || client.state != NetworkClient.Connecting)) return;
            connected = false;
            isReady = false;
            var other = peer;
            if (client != null)
            {
                client.state = NetworkClient.Disconnected;
                if (other != null) Loopback.Post(() => NetworkServer.Dropped(other));
            }
            else
            {
                Loopback.Post(() => NetworkServer.Dropped(this));
                if (other != null) Loopback.Post(() => { if (other.client != null) other.client.Dropped(); });
            }
        }

        internal bool GetPlayerController(short id, out PlayerController pc)
        {
            pc = id >= 0 && id < m_PlayerControllers.Count && m_PlayerControllers[id].IsValid ? m_PlayerControllers[id] : null;
            return pc != null;
        }
        internal void SetPlayerController(PlayerController pc)
        {
            while (pc.playerControllerId >= m_PlayerControllers.Count) m_PlayerControllers.Add(new PlayerController());
            m_PlayerControllers[pc.playerControllerId] = pc;
        }

        /// <summary>
        /// UNET's string also ends with the connection's channel count.
        /// </summary>
        public override string ToString() { return "hostId: " + hostId + " connectionId: " + connectionId + " isReady: " + isReady; }
    }

    static class Loopback
    {
        static readonly List<Action> queue = new List<Action>();
        static readonly HashSet<string> reported = new HashSet<string>();

        internal static void Post(Action a) { queue.Add(a); Hook(); }
        internal static void Hook() { Engine.BeforeUpdate -= Pump; Engine.BeforeUpdate += Pump; }

        static void Pump()
        {
            var items = queue.ToArray();
            queue.Clear();
            foreach (var a in items) Run(a);
            NetworkManager.UpdateScene();
        }
        internal static void Run(Action a) { try { a(); } catch (Exception e) { Engine.LogException(e); } }

        internal static void Invoke(Dictionary<short, NetworkMessageDelegate> handlers, NetworkConnection conn, short msgType, byte[] bytes)
        {
            if (!handlers.TryGetValue(msgType, out var h))
            {
                // Logged once per message id on each side (client or server), and never for
                // Connect or Disconnect. UNET logs an unknown id every time one arrives.
                if (msgType != MsgType.Connect && msgType != MsgType.Disconnect && reported.Add((conn.client != null ? "client " : "server ") + msgType)) Debug.LogError("Unknown message ID " + msgType + " connId:" + conn.connectionId);
                return;
            }
            var m = new NetworkMessage { msgType = msgType, conn = conn, reader = new NetworkReader(bytes) };
            Run(() => h(m));
        }

        internal static void Clear() { queue.Clear(); reported.Clear(); }

        // This machine: loopback addresses, its own name and the addresses of its own interfaces.
        internal static bool IsThisMachine(string address)
        {
            if (string.IsNullOrEmpty(address)) return false;
            string a = address.Trim().ToLowerInvariant();
            if (a == "localhost" || a == Dns.GetHostName().ToLowerInvariant()) return true;
            if (!IPAddress.TryParse(a, out var ip)) return false;
            if (ip.IsIPv4MappedToIPv6) ip = ip.MapToIPv4();
            if (IPAddress.IsLoopback(ip)) return true;
            try
            {
                foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
                    foreach (var ua in ni.GetIPProperties().UnicastAddresses)
                        if (ua.Address.Equals(ip)) return true;
            }
            catch (NetworkInformationException) { }
            return false;
        }
    }
}
