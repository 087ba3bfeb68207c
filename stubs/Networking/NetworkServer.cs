// Stand-in for UNET's NetworkServer (the engine is not available here): listens only inside this process;
// connections (index = connectionId, 0 = the host's local client, null where none), message handlers, sends,
// netIds for spawned objects, players per connection, ready state and client authority, as UNET keeps them.
// Spawning shows an object to the ready clients by calling OnStartClient once on the shared object.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        internal static bool s_Active;
        static bool s_LocalClientActive;
        static int s_Port;
        internal static int maxConnections = 4;
        static uint s_NextNetId = 1;
        static readonly List<NetworkConnection> s_Connections = new List<NetworkConnection>();
        static readonly ReadOnlyCollection<NetworkConnection> s_ConnectionsRO = s_Connections.AsReadOnly();
        static readonly Dictionary<short, NetworkMessageDelegate> s_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();

        /// <summary>
        /// Unlike UNET's flag, active reads false while OtherGame.PlayerSide is true even though
        /// the server is listening; code in this class checks s_Active for the raw state.
        /// </summary>
        public static bool active { get { return s_Active && !OtherGame.PlayerSide; } }
        public static bool localClientActive { get { return s_LocalClientActive; } }
        public static int serverHostId { get { return s_Active ? 0 : -1; } }
        public static ReadOnlyCollection<NetworkConnection> connections { get { return s_ConnectionsRO; } }
        public static Dictionary<NetworkInstanceId, NetworkIdentity> objects { get { return s_Objects; } }

        public static bool Listen(int serverPort)
        {
            // Listen always succeeds here and binds no socket; UNET's Listen returns false when
            // the port cannot be opened.
            s_Active = true;
            s_Port = serverPort;
            if (s_Connections.Count == 0) s_Connections.Add(null);
            Loopback.Hook();
            return true;
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) { s_Handlers[msgType] = handler; }

        public static bool SendToAll(short msgType, MessageBase msg)
        {
            bool ok = true;
            foreach (var c in s_Connections.ToArray()) if (c != null && c.connected) ok &= c.Send(msgType, msg);
            return ok;
        }
        /// <summary>
        /// contextObj is ignored in this stub, so the message goes to every ready connection; UNET
        /// sends only to the object's ready observers when contextObj is given.
        /// </summary>
        public static bool SendToReady(GameObject contextObj, short msgType, MessageBase msg)
        {
            bool ok = true;
            foreach (var c in s_Connections.ToArray()) if (c != null && c.connected && c.isReady) ok &= c.Send(msgType, msg);
            return ok;
        }
        public static void SendToClient(int connectionId, short msgType, MessageBase msg)
        {
            if (connectionId >= 0 && connectionId < s_Connections.Count && s_Connections[connectionId] != null) { s_Connections[connectionId].Send(msgType, msg); return; }
            Debug.LogError("Failed to send message to connection ID '" + connectionId + ", not found in connection list");
        }

        // ---------- connections ----------
        internal static void AddLocalClient(NetworkConnection clientEnd)
        {
            var conn = new NetworkConnection { connectionId = 0, hostId = -1, address = "localClient", connected = true, local = true, peer = clientEnd };
            clientEnd.peer = conn;
            while (s_Connections.Count < 1) s_Connections.Add(null);
            s_Connections[0] = conn;
            s_LocalClientActive = true;
            Loopback.Invoke(s_Handlers, conn, MsgType.Connect, new byte[0]);
        }
        internal static void AcceptRemote(NetworkClient client, int port)
        {
            if (!s_Active || port != s_Port || client.state != NetworkClient.Connecting) return;   // nobody answers
            if (s_Connections.Skip(1).Count(c => c != null) >= maxConnections) { client.Dropped(); return; }
            int id = 1;
            while (id < s_Connections.Count && s_Connections[id] != null) id++;
            while (s_Connections.Count <= id) s_Connections.Add(null);
            var clientEnd = client.connection;
            var conn = new NetworkConnection { connectionId = id, hostId = 0, address = "::ffff:127.0.0.1", connected = true, peer = clientEnd };
            clientEnd.peer = conn;
            clientEnd.connectionId = id;
            clientEnd.connected = true;
            client.state = NetworkClient.Open;
            s_Connections[id] = conn;
            Loopback.Invoke(s_Handlers, conn, MsgType.Connect, new byte[0]);
            client.Connected();
        }
        internal static void Deliver(NetworkConnection conn, short msgType, byte[] bytes)
        {
            if (!s_Active || !conn.connected || !s_Connections.Contains(conn)) return;
            Loopback.Invoke(s_Handlers, conn, msgType, bytes);
        }
        internal static void Dropped(NetworkConnection conn)
        {
            conn.connected = false;
            conn.isReady = false;
            int i = s_Connections.IndexOf(conn);
            if (!s_Active || i < 0) return;
            s_Connections[i] = null;
            if (conn.local) s_LocalClientActive = false;
            Loopback.Invoke(s_Handlers, conn, MsgType.Disconnect, new byte[0]);
        }

        public static void DisconnectAll()
        {
            foreach (var c in s_Connections.ToArray()) if (c != null) c.Disconnect();
            s_LocalClientActive = false;
        }

        public static void Shutdown()
        {
            foreach (var c in s_Connections.ToArray())
            {
                if (c == null) continue;
                c.connected = false;
                var other = c.peer;
                if (other != null) Loopback.Post(() => { if (other.client != null) other.client.Dropped(); });
            }
            s_Connections.Clear();
            s_Handlers.Clear();
            s_Active = false;
            s_LocalClientActive = false;
            OtherGame.serving = false;
            CleanupIfStopped();
        }

        // Stand-in: forgets all network state of the process, clients and manager included (a fresh process for the next test).
        public static void Reset()
        {
            NetworkManager.singleton = null;
            NetworkManager.networkSceneName = "";
            NetworkManager.ClearLoading();
            NetworkClient.ShutdownAll();
            Shutdown();
            OtherGame.Reset();
            foreach (var uv in s_Objects.Values.ToArray()) if (uv != null) uv.ResetState();
            s_Objects.Clear();
            s_NextNetId = 1;
            Loopback.Clear();
        }

        // ---------- ready ----------
        public static void SetClientReady(NetworkConnection conn)
        {
            if (conn.isReady) return;
            conn.isReady = true;
            foreach (var uv in s_Objects.Values.OrderBy(v => v.netId.Value).ToArray()) ShowTo(uv, conn);
        }
        public static void SetAllClientsNotReady()
        {
            // UNET also removes each such connection from the observers of spawned objects; this
            // stub keeps no observer lists, so it only clears the flag and sends NotReady.
            foreach (var c in s_Connections.ToArray())
                if (c != null && c.isReady) { c.isReady = false; c.Send(MsgType.NotReady, new NetworkSystem.EmptyMessage()); }
        }

        static void ShowTo(NetworkIdentity uv, NetworkConnection conn)
        {
            if (uv == null || uv.clientStarted) return;
            if (conn.local) uv.StartClient();
            else if (conn.peer?.client != null && conn.peer.client.other) Loopback.Post(() => { if (conn.connected) uv.StartClient(); });
            else Loopback.Post(() => { if (conn.connected) OtherGame.AsPlayer(uv.StartClient); });
        }

        // ---------- spawning ----------
        public static void Spawn(GameObject obj)
        {
            if (!s_Active) { Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server."); return; }
            var uv = obj == null ? null : obj.GetComponent<NetworkIdentity>();
            if (uv == null) { Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj); return; }
            if (obj.isAsset) { Debug.LogError("GameObject " + obj.name + " is a prefab, it can't be spawned. This will cause errors in builds."); return; }
            SpawnObject(uv);
        }
        static void SpawnObject(NetworkIdentity uv)
        {
            if (uv.serverStarted && !uv.m_NetId.IsEmpty()) return;
            uv.m_NetId = new NetworkInstanceId(s_NextNetId++);
            uv.destroyedOnNetwork = false;
            s_Objects[uv.m_NetId] = uv;
            uv.StartServer();
            foreach (var c in s_Connections.ToArray()) if (c != null && c.connected && c.isReady) ShowTo(uv, c);
        }
        // Scene objects: every identity in the scene that is not spawned yet (UNET activates them and spawns them).
        public static bool SpawnObjects()
        {
            if (!s_Active) return true;
            var uvs = Engine.SceneObjects().Select(g => g.GetComponent<NetworkIdentity>())
                .Where(uv => uv != null && uv.m_NetId.IsEmpty() && (uv.gameObject.hideFlags & HideFlags.HideAndDontSave) != HideFlags.HideAndDontSave).ToArray();
            foreach (var uv in uvs) uv.gameObject.SetActive(true);
            foreach (var uv in uvs) if (uv != null && uv.m_NetId.IsEmpty()) { uv.sceneObject = true; SpawnObject(uv); }
            return true;
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            return s_Objects.TryGetValue(netId, out var uv) && uv != null ? uv.gameObject : null;
        }

        public static void Destroy(GameObject obj)
        {
            if (obj == null) { Debug.Log("NetworkServer DestroyObject is null"); return; }
            var uv = obj.GetComponent<NetworkIdentity>();
            if (uv == null) { Debug.LogError("NetworkServer.Destroy: " + obj + " has no NetworkIdentity"); return; }
            Forget(uv);
            Object.Destroy(obj);
        }
        // The object leaves the network: OnNetworkDestroy on the clients that had it, owner and netId tables updated.
        internal static void Forget(NetworkIdentity uv)
        {
            if (s_Objects.TryGetValue(uv.m_NetId, out var known) && ReferenceEquals(known, uv)) s_Objects.Remove(uv.m_NetId);
            if (uv.m_Owner != null) uv.m_Owner.clientOwnedObjects.Remove(uv.m_NetId);
            uv.NetworkDestroy();
        }

        // Called when the network stops in this process: objects spawned at run time go, scene objects stay un-networked.
        internal static void CleanupIfStopped()
        {
            if (s_Active || NetworkClient.active) return;
            foreach (var uv in s_Objects.Values.ToArray())
            {
                if (uv == null) continue;
                bool scene = uv.sceneObject;
                uv.ResetState();
                if (!scene) Object.Destroy(uv.gameObject);
            }
            s_Objects.Clear();
        }

        // ---------- players ----------
        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            var uv = player == null ? null : player.GetComponent<NetworkIdentity>();
            if (uv == null) { Debug.Log("AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player); return false; }
            if (conn.GetPlayerController(playerControllerId, out var existing) && existing.gameObject != null)
            { Debug.Log("AddPlayer: player object already exists for playerControllerId of " + playerControllerId); return false; }
            conn.SetPlayerController(new PlayerController(player, playerControllerId));
            uv.m_ConnectionToClient = conn;
            uv.m_PlayerId = playerControllerId;
            FinishPlayer(conn, uv, player, playerControllerId);
            return true;
        }
        public static bool ReplacePlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            var uv = player == null ? null : player.GetComponent<NetworkIdentity>();
            if (uv == null) { Debug.LogError("ReplacePlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player); return false; }
            if (conn.GetPlayerController(playerControllerId, out var old) && old.unetView != null)
            {
                old.unetView.SetNotLocalPlayer();
                old.unetView.m_Owner = null;
            }
            conn.SetPlayerController(new PlayerController(player, playerControllerId));
            uv.m_ConnectionToClient = conn;
            uv.m_PlayerId = playerControllerId;
            FinishPlayer(conn, uv, player, playerControllerId);
            return true;
        }
        static void FinishPlayer(NetworkConnection conn, NetworkIdentity uv, GameObject player, short id)
        {
            if (uv.netId.IsEmpty()) Spawn(player);
            var clientEnd = conn.peer;
            if (clientEnd == null) return;
            if (conn.local) NetworkClient.Owner(clientEnd, uv, id);
            else Loopback.Post(() => NetworkClient.Owner(clientEnd, uv, id));
        }
        public static void DestroyPlayersForConnection(NetworkConnection conn)
        {
            if (conn.playerControllers.Count == 0) return;
            foreach (var id in conn.clientOwnedObjects.ToArray())
            {
                var obj = FindLocalObject(id);
                if (obj != null) Destroy(obj);
            }
            conn.clientOwnedObjects.Clear();
            foreach (var pc in conn.playerControllers)
            {
                if (pc.IsValid && pc.unetView != null) Destroy(pc.unetView.gameObject);
                pc.gameObject = null;
            }
            conn.playerControllers.Clear();
        }
    }
}
