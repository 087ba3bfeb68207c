// Stand-in for UNET's NetworkManager (the engine is not available here): UNET's own flow in one process.
// StartHost = server + local client, StartServer = server only, StartClient = a client that reaches a server in
// this process when networkAddress is this machine. ServerChangeScene loads the scene through SceneManager; the
// clients share the server's world, so they load nothing themselves and become ready again once it is loaded.
// When both server and clients are stopped, objects spawned at run time are destroyed. A server whose manager
// object is destroyed stops.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public static string networkSceneName = "";
        static AsyncOperation s_LoadingSceneAsync;
        static NetworkManager s_ServerOwner;

        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public int maxConnections = 4;
        public bool dontDestroyOnLoad = true;
        public bool autoCreatePlayer = true;
        public GameObject playerPrefab;
        public List<GameObject> spawnPrefabs = new List<GameObject>();
        [NonSerialized] public NetworkClient client;
        [NonSerialized] public bool isNetworkActive;

        public int numPlayers
        {
            get { return NetworkServer.connections.Where(c => c != null).Sum(c => c.playerControllers.Count(p => p.IsValid)); }
        }

        void Awake() { InitializeSingleton(); }
        // A server whose manager is gone (another copy's, with the shared world's scene) stops.
        void OnDestroy() { if (s_ServerOwner == this && NetworkServer.s_Active) NetworkServer.Shutdown(); }
        void InitializeSingleton()
        {
            if (singleton != null && singleton == this) return;
            if (dontDestroyOnLoad)
            {
                if (singleton != null)
                {
                    Debug.Log("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time. The duplicate NetworkManager will not be used.");
                    Destroy(gameObject);
                    return;
                }
                singleton = this;
                DontDestroyOnLoad(gameObject);
            }
            else singleton = this;
        }

        // ---------- start / stop ----------
        public bool StartServer()
        {
            InitializeSingleton();
            OnStartServer();
            NetworkServer.maxConnections = maxConnections;
            if (!NetworkServer.Listen(networkPort)) { Debug.LogError("StartServer listen failed."); return false; }
            s_ServerOwner = this;
            NetworkServer.RegisterHandler(MsgType.Connect, m => OnServerConnect(m.conn));
            NetworkServer.RegisterHandler(MsgType.Disconnect, m => OnServerDisconnect(m.conn));
            NetworkServer.RegisterHandler(MsgType.Ready, m => OnServerReady(m.conn));
            NetworkServer.RegisterHandler(MsgType.AddPlayer, m => OnServerAddPlayer(m.conn, m.ReadMessage<AddPlayerMessage>().playerControllerId));
            isNetworkActive = true;
            // UNET changes to onlineScene at this point when one is set; this stub has no online
            // or offline scene, so starting a server always spawns the objects of the scene
            // already loaded.
            NetworkServer.SpawnObjects();
            return true;
        }
        public NetworkClient StartClient()
        {
            InitializeSingleton();
            isNetworkActive = true;
            client = new NetworkClient();
            RegisterClientMessages(client);
            client.Connect(networkAddress, networkPort);
            OnStartClient(client);
            return client;
        }
        public virtual NetworkClient StartHost()
        {
            OnStartHost();
            if (!StartServer()) return null;
            networkAddress = "localhost";
            client = new NetworkClient();
            client.ConnectLocal();
            RegisterClientMessages(client);
            OnStartClient(client);
            return client;
        }
        /// <summary>
        /// UNET also registers playerPrefab and spawnPrefabs with ClientScene and handles the
        /// scene-change and error messages; this stub handles only connect, disconnect and
        /// not-ready.
        /// </summary>
        void RegisterClientMessages(NetworkClient c)
        {
            c.RegisterHandler(MsgType.Connect, m => OnClientConnect(m.conn));
            c.RegisterHandler(MsgType.Disconnect, m => OnClientDisconnect(m.conn));
            c.RegisterHandler(MsgType.NotReady, m => { ClientScene.SetNotReady(m.conn); OnClientNotReady(m.conn); });
        }

        public void StopHost()
        {
            OnStopHost();
            StopServer();
            StopClient();
        }
        public void StopServer()
        {
            if (!NetworkServer.active) return;
            OnStopServer();
            NetworkServer.Shutdown();
            isNetworkActive = false;
        }
        public void StopClient()
        {
            OnStopClient();
            isNetworkActive = false;
            if (client != null) { client.Disconnect(); client.Shutdown(); client = null; }
        }
        public static void Shutdown()
        {
            if (singleton == null) return;
            singleton.StopHost();
            singleton = null;
        }

        public bool IsClientConnected() { return client != null && client.isConnected; }

        // ---------- scenes ----------
        public virtual void ServerChangeScene(string newSceneName)
        {
            if (string.IsNullOrEmpty(newSceneName)) { Debug.LogError("ServerChangeScene empty scene name"); return; }
            NetworkServer.SetAllClientsNotReady();
            networkSceneName = newSceneName;
            s_LoadingSceneAsync = SceneManager.LoadSceneAsync(newSceneName);
            Loopback.Hook();
        }
        internal static void ClearLoading() { s_LoadingSceneAsync = null; }
        internal static void UpdateScene()
        {
            if (s_LoadingSceneAsync == null || !s_LoadingSceneAsync.isDone) return;
            s_LoadingSceneAsync = null;
            if (singleton != null) singleton.FinishLoadScene();
        }
        void FinishLoadScene()
        {
            if (NetworkServer.active)
            {
                NetworkServer.SpawnObjects();
                OnServerSceneChanged(networkSceneName);
            }
            if (IsClientConnected()) OnClientSceneChanged(client.connection);
            OtherGame.SceneLoaded();
        }

        // ---------- hooks (UNET's defaults) ----------
        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnServerDisconnect(NetworkConnection conn) { NetworkServer.DestroyPlayersForConnection(conn); }
        public virtual void OnServerReady(NetworkConnection conn) { NetworkServer.SetClientReady(conn); }
        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
        {
            if (playerPrefab == null) { Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object."); return; }
            if (playerPrefab.GetComponent<NetworkIdentity>() == null) { Debug.LogError("The PlayerPrefab does not have a NetworkIdentity. Please add a NetworkIdentity to the player prefab."); return; }
            if (conn.GetPlayerController(playerControllerId, out var pc) && pc.gameObject != null) { Debug.LogError("There is already a player at that playerControllerId for this connections."); return; }
            // The player is placed at the origin in this stub; UNET uses the position and rotation
            // from GetStartPosition when a start position exists.
            var player = Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
            NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
        }
        public virtual void OnServerSceneChanged(string sceneName) { }
        public virtual void OnClientConnect(NetworkConnection conn)
        {
            ClientScene.Ready(conn);
            // UNET readies the connection and adds a player here only when no onlineScene is set
            // or it equals offlineScene; this stub always does.
            if (autoCreatePlayer) ClientScene.AddPlayer(conn, 0);
        }
        public virtual void OnClientDisconnect(NetworkConnection conn) { StopClient(); }
        public virtual void OnClientNotReady(NetworkConnection conn) { }
        public virtual void OnClientSceneChanged(NetworkConnection conn)
        {
            ClientScene.Ready(conn);
            if (!autoCreatePlayer) return;
            if (!conn.playerControllers.Any(p => p.IsValid && p.gameObject != null)) ClientScene.AddPlayer(conn, 0);
        }
        public virtual void OnStartHost() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient(NetworkClient client) { }
        public virtual void OnStopServer() { }
        public virtual void OnStopClient() { }
        public virtual void OnStopHost() { }
    }
}
