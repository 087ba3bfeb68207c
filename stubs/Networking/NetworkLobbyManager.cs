// Stand-in for UNET's NetworkLobbyManager and NetworkLobbyPlayer (the engine is not available here): UNET's lobby
// flow in one process. A lobby player per connection while the server is in lobbyScene (slots), ready flags sent
// as LobbyReadyToBegin messages, OnLobbyServerPlayersReady when all are ready (default: ServerChangeScene(playScene)),
// a game player made for each lobby player once its client is ready in the play scene and put in its place, and
// back to the lobby players when the server changes to lobbyScene. The ready flags live once, on the shared
// lobby player: entering the lobby does not clear them on the client side as UNET's client copies are cleared.
// The server keeps its lobbyScene when a client here blanks the shared field; a lobby player's ready message goes
// from the client that owns it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
    public class NetworkLobbyManager : NetworkManager
    {
        struct PendingPlayer { public NetworkConnection conn; public GameObject lobbyPlayer; }

        public string lobbyScene = "";
        public string playScene = "";
        public NetworkLobbyPlayer lobbyPlayerPrefab;
        public GameObject gamePlayerPrefab;
        public int maxPlayers = 4;
        public int minPlayers;
        public int maxPlayersPerConnection = 1;
        [NonSerialized] public NetworkLobbyPlayer[] lobbySlots = new NetworkLobbyPlayer[0];
        readonly List<PendingPlayer> m_PendingPlayers = new List<PendingPlayer>();

        static string LoadedScene { get { return SceneManager.GetActiveScene().name; } }
        // The server keeps its lobby scene when a client in this process blanks the shared field (DMManager.connect2IP).
        string m_ServerLobbyScene;
        string ServerLobbyScene { get { return string.IsNullOrEmpty(lobbyScene) ? m_ServerLobbyScene : lobbyScene; } }

        // ---------- server ----------
        public override void OnStartServer()
        {
            if (string.IsNullOrEmpty(lobbyScene)) { Debug.LogError("NetworkLobbyManager LobbyScene is empty. Set the LobbyScene in the inspector for the NetworkLobbyMangaer"); return; }
            if (string.IsNullOrEmpty(playScene)) { Debug.LogError("NetworkLobbyManager PlayScene is empty. Set the PlayScene in the inspector for the NetworkLobbyMangaer"); return; }
            if (lobbySlots.Length == 0) lobbySlots = new NetworkLobbyPlayer[maxPlayers];
            m_ServerLobbyScene = lobbyScene;
            // UNET's OnStartServer also registers handlers for the LobbySceneLoaded and
            // LobbyReturnToLobby messages; this stub registers only the ready message.
            NetworkServer.RegisterHandler(MsgType.LobbyReadyToBegin, OnServerReadyToBeginMessage);
            OnLobbyStartServer();
        }
        public override void OnStartHost() { OnLobbyStartHost(); }
        public override void OnStopHost() { OnLobbyStopHost(); }

        public override void OnServerConnect(NetworkConnection conn)
        {
            if (numPlayers >= maxPlayers) { conn.Disconnect(); return; }
            if (LoadedScene != ServerLobbyScene) { conn.Disconnect(); return; }
            base.OnServerConnect(conn);
            OnLobbyServerConnect(conn);
        }
        public override void OnServerDisconnect(NetworkConnection conn)
        {
            base.OnServerDisconnect(conn);
            for (int i = 0; i < lobbySlots.Length; i++)
            {
                var player = lobbySlots[i];
                if (player != null && player.connectionToClient == conn) { lobbySlots[i] = null; NetworkServer.Destroy(player.gameObject); }
            }
            OnLobbyServerDisconnect(conn);
        }
        public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
        {
            if (LoadedScene != ServerLobbyScene) return;
            if (conn.playerControllers.Count(p => p.IsValid) >= maxPlayersPerConnection)
            { conn.Send(MsgType.LobbyAddPlayerFailed, new NetworkSystem.EmptyMessage()); return; }
            int slot = Array.FindIndex(lobbySlots, s => s == null);
            if (slot < 0) { conn.Send(MsgType.LobbyAddPlayerFailed, new NetworkSystem.EmptyMessage()); return; }
            var go = OnLobbyServerCreateLobbyPlayer(conn, playerControllerId);
            if (go == null) go = Instantiate(lobbyPlayerPrefab.gameObject, Vector3.zero, Quaternion.identity);
            var lp = go.GetComponent<NetworkLobbyPlayer>();
            lp.slot = (byte)slot;
            lobbySlots[slot] = lp;
            NetworkServer.AddPlayerForConnection(conn, go, playerControllerId);
        }
        public override void OnServerReady(NetworkConnection conn)
        {
            base.OnServerReady(conn);
            foreach (var pc in conn.playerControllers.ToArray())
                if (pc.gameObject != null && pc.gameObject.GetComponent<NetworkLobbyPlayer>() != null) SceneLoadedForPlayer(conn, pc.gameObject);
        }
        void SceneLoadedForPlayer(NetworkConnection conn, GameObject lobbyPlayer)
        {
            if (LoadedScene == ServerLobbyScene) { m_PendingPlayers.Add(new PendingPlayer { conn = conn, lobbyPlayer = lobbyPlayer }); return; }
            short controllerId = lobbyPlayer.GetComponent<NetworkIdentity>().playerControllerId;
            var gamePlayer = OnLobbyServerCreateGamePlayer(conn, controllerId);
            if (gamePlayer == null)
            {
                if (gamePlayerPrefab == null) { Debug.LogError("NetworkLobbyManager gamePlayerPrefab is empty"); return; }
                // The game player is placed at the origin in this stub; UNET places it at the
                // position and rotation from GetStartPosition when a start position exists, and at
                // the origin only otherwise.
                gamePlayer = Instantiate(gamePlayerPrefab, Vector3.zero, Quaternion.identity);
            }
            if (!OnLobbyServerSceneLoadedForPlayer(lobbyPlayer, gamePlayer)) return;
            NetworkServer.ReplacePlayerForConnection(conn, gamePlayer, controllerId);
        }

        void OnServerReadyToBeginMessage(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<LobbyReadyToBeginMessage>();
            if (!netMsg.conn.GetPlayerController(msg.slotId, out var pc)) { Debug.LogError("NetworkLobbyManager OnServerReadyToBeginMessage invalid playerControllerId " + msg.slotId); return; }
            var lp = pc.gameObject.GetComponent<NetworkLobbyPlayer>();
            lp.readyToBegin = msg.readyState;
            NetworkServer.SendToReady(null, MsgType.LobbyReadyToBegin, new LobbyReadyToBeginMessage { slotId = lp.slot, readyState = msg.readyState });
            CheckReadyToBegin();
        }
        public void CheckReadyToBegin()
        {
            if (LoadedScene != ServerLobbyScene) return;
            int ready = lobbySlots.Count(p => p != null && p.readyToBegin), players = lobbySlots.Count(p => p != null);
            if (minPlayers > 0 && ready < minPlayers) return;
            if (ready < players) return;
            m_PendingPlayers.Clear();
            OnLobbyServerPlayersReady();
        }

        public override void ServerChangeScene(string sceneName)
        {
            if (sceneName == ServerLobbyScene)
            {
                foreach (var lp in lobbySlots)
                {
                    if (lp == null) continue;
                    var uv = lp.GetComponent<NetworkIdentity>();
                    var conn = uv.connectionToClient;
                    if (conn == null) continue;
                    // UNET destroys the controller's object even when it is the lobby player
                    // itself; this stub keeps the lobby player in that case and skips lobby
                    // players whose connection is null.
                    if (conn.GetPlayerController(uv.playerControllerId, out var pc) && pc.gameObject != null && pc.gameObject != lp.gameObject) NetworkServer.Destroy(pc.gameObject);
                    if (NetworkServer.active)
                    {
                        lp.readyToBegin = false;
                        NetworkServer.ReplacePlayerForConnection(conn, lp.gameObject, uv.playerControllerId);
                    }
                }
            }
            base.ServerChangeScene(sceneName);
        }
        public override void OnServerSceneChanged(string sceneName)
        {
            if (sceneName != ServerLobbyScene)
            {
                foreach (var p in m_PendingPlayers.ToArray()) SceneLoadedForPlayer(p.conn, p.lobbyPlayer);
                m_PendingPlayers.Clear();
            }
            OnLobbyServerSceneChanged(sceneName);
        }

        // ---------- client ----------
        public override void OnStartClient(NetworkClient lobbyClient)
        {
            if (lobbySlots.Length == 0) lobbySlots = new NetworkLobbyPlayer[maxPlayers];
            // UNET's OnStartClient also registers lobbyPlayerPrefab and gamePlayerPrefab with
            // ClientScene and logs an error when either is missing; this stub registers no
            // prefabs.
            lobbyClient.RegisterHandler(MsgType.LobbyReadyToBegin, OnClientReadyToBegin);
            lobbyClient.RegisterHandler(MsgType.LobbyAddPlayerFailed, m => OnLobbyClientAddPlayerFailed());
            OnLobbyStartClient(lobbyClient);
        }
        public override void OnStopClient()
        {
            OnLobbyStopClient();
            CallOnClientExitLobby();
        }
        void OnClientReadyToBegin(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<LobbyReadyToBeginMessage>();
            if (msg.slotId >= lobbySlots.Length) { Debug.LogError("NetworkLobbyManager OnClientReadyToBegin invalid lobby slot " + msg.slotId); return; }
            var lp = lobbySlots[msg.slotId];
            if (lp == null) { Debug.LogError("NetworkLobbyManager OnClientReadyToBegin no player at lobby slot " + msg.slotId); return; }
            lp.readyToBegin = msg.readyState;
            lp.OnClientReady(msg.readyState);
        }
        public override void OnClientConnect(NetworkConnection conn)
        {
            OnLobbyClientConnect(conn);
            CallOnClientEnterLobby();
            base.OnClientConnect(conn);
        }
        public override void OnClientDisconnect(NetworkConnection conn)
        {
            OnLobbyClientDisconnect(conn);
            base.OnClientDisconnect(conn);
        }
        public override void OnClientSceneChanged(NetworkConnection conn)
        {
            if (LoadedScene == lobbyScene) { if (client != null && client.isConnected) CallOnClientEnterLobby(); }
            else CallOnClientExitLobby();
            base.OnClientSceneChanged(conn);
            OnLobbyClientSceneChanged(conn);
        }
        void CallOnClientEnterLobby()
        {
            OnLobbyClientEnter();
            foreach (var p in lobbySlots) if (p != null) p.OnClientEnterLobby();
        }
        void CallOnClientExitLobby()
        {
            OnLobbyClientExit();
            foreach (var p in lobbySlots) if (p != null) p.OnClientExitLobby();
        }

        // ---------- hooks ----------
        public virtual void OnLobbyStartHost() { }
        public virtual void OnLobbyStopHost() { }
        public virtual void OnLobbyStartServer() { }
        public virtual void OnLobbyServerConnect(NetworkConnection conn) { }
        public virtual void OnLobbyServerDisconnect(NetworkConnection conn) { }
        public virtual void OnLobbyServerSceneChanged(string sceneName) { }
        public virtual GameObject OnLobbyServerCreateLobbyPlayer(NetworkConnection conn, short playerControllerId) { return null; }
        public virtual GameObject OnLobbyServerCreateGamePlayer(NetworkConnection conn, short playerControllerId) { return null; }
        public virtual bool OnLobbyServerSceneLoadedForPlayer(GameObject lobbyPlayer, GameObject gamePlayer) { return true; }
        public virtual void OnLobbyServerPlayersReady() { ServerChangeScene(playScene); }
        public virtual void OnLobbyClientEnter() { }
        public virtual void OnLobbyClientExit() { }
        public virtual void OnLobbyClientConnect(NetworkConnection conn) { }
        public virtual void OnLobbyClientDisconnect(NetworkConnection conn) { }
        public virtual void OnLobbyStartClient(NetworkClient lobbyClient) { }
        public virtual void OnLobbyStopClient() { }
        public virtual void OnLobbyClientSceneChanged(NetworkConnection conn) { }
        public virtual void OnLobbyClientAddPlayerFailed() { }
    }

    [DisallowMultipleComponent]
    public class NetworkLobbyPlayer : NetworkBehaviour
    {
        /// <summary>
        /// In UNET slot and readyToBegin are SyncVars that the server copies to every client's own
        /// copy; here they are plain fields on the one shared object.
        /// </summary>
        [NonSerialized] public byte slot;
        [NonSerialized] public bool readyToBegin;

        static NetworkLobbyManager Lobby { get { return NetworkManager.singleton as NetworkLobbyManager; } }

        void Start() { DontDestroyOnLoad(gameObject); }

        public override void OnStartClient()
        {
            var lobby = Lobby;
            if (lobby == null) { Debug.LogError("LobbyPlayer could not find a NetworkLobbyManager. The LobbyPlayer requires a NetworkLobbyManager object to function. Make sure that there is one in the scene."); return; }
            if (slot < lobby.lobbySlots.Length) lobby.lobbySlots[slot] = this;
            OnClientEnterLobby();
        }

        public void SendReadyToBeginMessage() { SendReady(true); }
        public void SendNotReadyToBeginMessage() { SendReady(false); }
        void SendReady(bool state)
        {
            var lobby = Lobby;
            var own = connectionToClient?.peer;   // the client that owns this player (another copy's, too)
            if (own != null && own.isConnected) own.Send(MsgType.LobbyReadyToBegin, new LobbyReadyToBeginMessage { slotId = (byte)playerControllerId, readyState = state });
            else if (lobby != null && lobby.client != null) lobby.client.Send(MsgType.LobbyReadyToBegin, new LobbyReadyToBeginMessage { slotId = (byte)playerControllerId, readyState = state });
        }

        public virtual void OnClientEnterLobby() { }
        public virtual void OnClientExitLobby() { }
        public virtual void OnClientReady(bool readyState) { }
    }
}
