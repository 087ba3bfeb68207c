// The multiplayer lobby (build index 2, "multiplayerLobby"), laid out as the engine's scene file would lay it out:
// the lobby manager, DMManager with its menus, DMTeamManager with its slots, the chat, the server browser, the
// popup menus and the player list. Also the other copies of the game on this machine that the typed commands
// `serve` and `join` start (stubs/Networking/OtherGame.cs).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static Host.Build;
using Tools = UnityEditor.Events.UnityEventTools;

namespace Host
{
    /// <summary>
    /// Build lays out the lobby. Serve, Join and Say act on it for the typed commands.
    /// </summary>
    public static class LobbyScene
    {
        /// <summary>
        /// tm.version gets this value. Join sends it when no version is given.
        /// </summary>
        public const string Version = "1.0";
        /// <summary>
        /// The index in this list is what the GameMode dropdown passes to ServerSetGameMode.
        /// </summary>
        static readonly string[] modes = { "Deathmatch", "Sandbox", "Siege", "Escort" };

        /// <summary>
        /// Shorthand for Engine.BuildAsset, used for every prefab here.
        /// </summary>
        static GameObject Asset(Func<GameObject> make) { return Engine.BuildAsset(make); }

        /// <summary>A slot: an image, an icon and the text the team manager writes (its child 2, or 3 for a crew).</summary>
        static Button Slot(string name, Transform parent, string text, bool crew, UnityAction<int> onClick, int id)
        {
            // Button leaves its text label as child 0. Frame is then put at 0 and Icon at 1, and
            // for a crew slot Count at 2. Moving the label last puts it at index 2 for a captain
            // and 3 for a crew slot.
            var b = Button(name, parent, text);
            var label = b.transform.GetChild(0);
            Ui("Frame", b.transform).transform.SetSiblingIndex(0);
            Ui("Icon", b.transform).transform.SetSiblingIndex(1);
            if (crew) Ui("Count", b.transform).transform.SetSiblingIndex(2);
            label.SetAsLastSibling();
            // The slot's position id is stored in the listener and passed to onClick.
            Tools.AddIntPersistentListener(b.onClick, onClick, id);
            return b;
        }

        /// <summary>
        /// Each popup starts hidden and is returned as its PopupMenu.
        /// </summary>
        static PopupMenu Popup(string name, Transform parent) { var g = Ui(name, parent); g.SetActive(false); return g.AddComponent<PopupMenu>(); }

        /// <summary>The default ship with extra armour: a second AI design.</summary>
        static TextAsset Heavy()
        {
            // This starts from the default ship and appends eight parts to its save data.
            saveData2 s = AirshipGenerator.TextToSave(Catalog.DefaultShip().bytes);
            int n = s.objID.Length, extra = 8;
            // Every per-part array is grown by the same eight, so all stay parallel. The new rotx,
            // roty and rotz entries stay 0.
            Array.Resize(ref s.objID, n + extra); Array.Resize(ref s.posx, n + extra); Array.Resize(ref s.posy, n + extra); Array.Resize(ref s.posz, n + extra);
            Array.Resize(ref s.rotx, n + extra); Array.Resize(ref s.roty, n + extra); Array.Resize(ref s.rotz, n + extra); Array.Resize(ref s.rotw, n + extra);
            Array.Resize(ref s.savedWeaponGroups, n + extra);
            for (int i = n; i < n + extra; i++)   // armour plates on both sides of the hull
            { int k = i - n; s.objID[i] = 1; s.posx[i] = k % 2 == 0 ? 22 : 26; s.posy[i] = k / 4; s.posz[i] = 23 + (k / 2) % 2; s.rotw[i] = 1; }
            // The result is saved as a ship file named "Heavy".
            return Catalog.ShipFile("Heavy", s);
        }

        public static void Build()
        {
            // prefab assets: the player list entry, the lobby player, the AI captain
            var block = Asset(() =>
            {
                // The player list entry prefab. Clicking the block calls JoinCrew. Its
                // CaptainButton gets id 3 and a back-reference to the block as pb.
                var b = Ui("PlayerBlock", null, 0, 0, 150, 20).AddComponent<PlayerBlock>();
                b.rt = (RectTransform)b.transform; b.nameTagBackground = b.gameObject.AddComponent<Image>();
                b.nameTag = Label("Name", b.transform); b.isYouFlag = Ui("Flag", b.transform).AddComponent<Image>();
                var join = b.gameObject.AddComponent<Button>();
                Tools.AddPersistentListener(join.onClick, b.JoinCrew);
                b.cb = b.gameObject.AddComponent<CaptainButton>();
                b.cb.id = 3; Set(b.cb, "pb", b);
                return b.gameObject;
            }).GetComponent<PlayerBlock>();
            var lobbyPlayer = Asset(() =>
            {
                // The lobby player prefab is tagged "Player" and carries the entry prefab for its
                // lobby list block.
                var g = new GameObject("LobbyPlayer", typeof(NetworkIdentity), typeof(lobbyPlayerManager)) { tag = "Player" };
                g.GetComponent<lobbyPlayerManager>().playerBlockProto = block;
                return g;
            });
            TextAsset skiff = Catalog.DefaultShip(), heavy = Heavy();
            var gmd = Asset(() => new GameObject("GMData", typeof(GMData))).GetComponent<GMData>();
            // The AI menu below reads aiShips[0] to aiShips[3] for its button names, so this list
            // needs at least four designs.
            gmd.aiShips = new[] { skiff, heavy, Catalog.Cutter(), Catalog.Gunboat() };   // an AI captain's first design is its seat's
            var aiPlayer = Asset(() =>
            {
                // The AI lobby player is tagged "ai". It carries the entry prefab and this GMData
                // prefab.
                var g = new GameObject("AIPlayer", typeof(NetworkIdentity), typeof(AILobbyPlayer)) { tag = "ai" };
                g.GetComponent<AILobbyPlayer>().playerBlockProto = block;
                g.GetComponent<AILobbyPlayer>().gmdPrefab = gmd;
                return g;
            });

            // world
            var cam = Go("Main Camera", null, new Vector3(0, 2, -20), typeof(Camera));
            cam.tag = "MainCamera";
            cam.GetComponent<Camera>().orthographic = true;
            // The orthographic size is 20 world units.
            cam.GetComponent<Camera>().orthographicSize = 20;
            Go("EventSystem", null, typeof(EventSystem));
            Go("Parts", null, typeof(buildPrefabs)).GetComponent<buildPrefabs>().prefabs = Catalog.Parts();
            UiAudio();
            var bg = Go("Background", null, typeof(BackgroundManager)).GetComponent<BackgroundManager>();
            bg.shipLocation = Go("ShipLocation", bg.transform).transform; bg.spinSpeed = 10;

            // the lobby manager
            var network = Go("network", null);
            network.tag = "network";
            var net = network.AddComponent<lobbyOverrides>();
            // The scene names must match the lobby and battle scenes: "multiplayerLobby" and
            // "deathmatch".
            net.lobbyScene = "multiplayerLobby"; net.playScene = "deathmatch";
            net.lobbyPlayerPrefab = lobbyPlayer.GetComponent<lobbyPlayerManager>(); net.gamePlayerPrefab = PlayerPrefab.Game();
            // ShipNode is registered so the network can spawn it.
            net.spawnPrefabs.Add(BattlePrefabs.ShipNode());
            net.maxPlayers = 40; net.maxConnections = 40;

            // the team manager: a networked scene object, inactive until the network spawns it (as a built scene has it)
            var tmGo = Go("TeamManager", null, typeof(NetworkIdentity));
            // The object is deactivated before DMTeamManager is added.
            tmGo.SetActive(false);
            var tm = tmGo.AddComponent<DMTeamManager>();
            tm.serverInfo = new ServerInfo();
            // Four ships a team matches the four ship containers per side built below and the "4"
            // shown in the ships-per-team field.
            tm.shipsPerTeam = 4; tm.version = Version; tm.AIPlayer = aiPlayer; tm.brManager = bg;
            tm.readyColor = Color.green; tm.unreadyColor = Color.red;
            Set(tm, "gold", new Color(1, 0.84f, 0));
            // There are eight colours, blue for indices 0 to 3 and red for 4 to 7. This is the
            // same index order as captainSlots, 4 * team + captain.
            Set(tm, "teamCaptainColor", new[] { Color.blue, Color.blue, Color.blue, Color.blue, Color.red, Color.red, Color.red, Color.red });

            // the lobby menus (DMManager; kept across the battle)
            var lobby = Ui("Canvas", null, 0, 0, 1280, 720);
            lobby.AddComponent<Canvas>();
            // The lobby canvas is a networked object. DMManager and ServerBrowser share it.
            lobby.AddComponent<NetworkIdentity>();
            var dm = lobby.AddComponent<DMManager>();
            var browser = lobby.AddComponent<ServerBrowser>();
            dm.serverBrowser = browser; dm.teamManager = tmGo;
            Set(dm, "dmtm", tm);
            var panel = Ui("Lobby", lobby.transform);
            dm.allUIObjects = panel;

            var main = Ui("Main", lobby.transform);
            main.AddComponent<menus>();
            // The Hangar button calls toHangar on a multiBattleBegin added to the Main panel.
            Button("Hangar", main.transform, "Hangar", main.AddComponent<multiBattleBegin>().toHangar);

            var mp = Ui("Multiplayer", lobby.transform);
            dm.multiplayerButtons = mp;
            Button("Host", mp.transform, "Host", dm.host);
            Button("Single", mp.transform, "Single Player", dm.localSingle);
            dm.ipField = Input("IP", mp.transform, dm.submitIP).gameObject;
            Button("Join", mp.transform, "Join", dm.connect2IP);
            var pub = Ui("Public", mp.transform).AddComponent<Toggle>();
            // The Public toggle's value goes straight to TogglePublicHost.
            Tools.AddPersistentListener(pub.onValueChanged, browser.TogglePublicHost);
            var servers = Ui("Servers", mp.transform);
            var sbui = servers.AddComponent<ServerBrowserUI>();
            browser.serverBrowserUI = sbui; sbui.serverBrowser = browser;
            sbui.contentContainer = (RectTransform)Ui("Content", servers.transform, 0, 0, 300, 0).transform;
            sbui.joinButtonProto = Asset(() =>
            {
                var b = Button("JoinServer", null, "");
                var j = b.gameObject.AddComponent<ServerJoinButton>();
                j.serverName = b.GetComponentInChildren<Text>(); j.matchTimeDisplay = Label("Time", b.transform);
                Tools.AddPersistentListener(b.onClick, j.joinServer);
                return b.gameObject;
            });
            Button("Refresh", servers.transform, "Refresh", browser.RefreshList);

            dm.disconnectButton = Button("Disconnect", lobby.transform, "Disconnect", dm.disconnect).gameObject;
            var connecting = Ui("Connecting", lobby.transform);
            Ui("Frame", connecting.transform); Ui("Dots", connecting.transform); Label("Text", connecting.transform, "Connecting");
            dm.attemptingConnectionButton = connecting;
            dm.matchStartButton = Button("MatchStart", lobby.transform, "Start Match", dm.launchDM).gameObject;
            dm.readyUpButton = Button("ReadyUp", lobby.transform, "Ready Up", tm.readyUp).gameObject;
            dm.toHangarButton = Button("ToHangar", lobby.transform, "To Hangar", dm.toHangar).gameObject;
            // These five start hidden.
            foreach (var g in new[] { dm.disconnectButton, connecting, dm.matchStartButton, dm.readyUpButton, dm.toHangarButton }) g.SetActive(false);

            // settings: mode, map, ships per team
            var settings = Ui("Settings", panel.transform);
            // Every dropdown made here starts non-interactable. A persistent listener passes the
            // chosen index to onChange.
            Dropdown Choice(string name, UnityAction<int> onChange, string[] options)
            {
                var g = Ui(name, settings.transform);
                var d = g.AddComponent<Dropdown>();
                d.targetGraphic = g.AddComponent<Image>(); d.captionText = Label("Label", g.transform);
                d.AddOptions(new System.Collections.Generic.List<string>(options));
                d.interactable = false;
                g.AddComponent<ScaleOnMouseover>();
                Tools.AddPersistentListener(d.onValueChanged, onChange);
                return d;
            }
            dm.gameModeSelector = Choice("GameMode", tm.ServerSetGameMode, modes);
            // These map options are in the same order as the deathmatch maps in DeathmatchScene.
            dm.mapSelector = Choice("Map", tm.ServerSetMap, new[] { "Cauldron", "Ridgeline" });
            dm.shipsPerTeamSlider = Input("ShipsPerTeam", settings.transform, tm.SetShipsPerTeam);
            // The field starts at "4", the same as tm.shipsPerTeam.
            dm.shipsPerTeamSlider.text = "4";
            tm.timerDisplay = Label("Timer", panel.transform, "5:00");
            var mass = Ui("MassBalance", panel.transform, 0, 0, 128.3f, 10);
            // The bar starts at 64.15, exactly half of the 128.3 frame.
            Set(tm, "massBalance", (RectTransform)Ui("Bar", mass.transform, 0, 0, 64.15f, 10).transform);
            Set(tm, "t1MassText", Label("Team1", mass.transform, "0K"));
            Set(tm, "t2MassText", Label("Team2", mass.transform, "0K"));

            // teams: 4 ships a side, each a captain slot and a crew slot (position id = team*100 + captain*10)
            var teams = Ui("Teams", panel.transform);
            dm.teamButtons = teams;
            var slotMenu = Popup("SlotMenu", lobby.transform);
            Button("AddAI", slotMenu.transform, "Add AI", slotMenu.AddAI);
            dm.captainSlots = new GameObject[8]; dm.crewSlots = new GameObject[8];
            tm.t1containers = new GameObject[4]; tm.t2containers = new GameObject[4];
            for (int t = 0; t < 2; t++)
            {
                var team = Ui("Team" + (t + 1), teams.transform);
                var header = Label("Header", team.transform, "Team " + (t + 1)).gameObject.AddComponent<CaptainButton>();
                // The team header is a CaptainButton with id 0 or 1 that offers the slot menu.
                header.id = t; header.mouseOverOptions = slotMenu.gameObject;
                Tools.AddIntPersistentListener(Button("Join", team.transform, "Captain").onClick, tm.SmartRegisterPlayerAsCaptain, t);
                for (int c = 0; c < 4; c++)
                {
                    var ship = Ui("Ship" + (c + 1), team.transform);
                    (t == 0 ? tm.t1containers : tm.t2containers)[c] = ship;
                    // Slots are indexed 4 * t + c and given position id t * 100 + c * 10. For
                    // example, team 1, ship 2 is slot 6 with id 120. The captain and crew slots of
                    // a ship share the id.
                    dm.captainSlots[4 * t + c] = Slot("Captain", ship.transform, "No Captain", false, tm.registerPlayerAsCaptain, t * 100 + c * 10).gameObject;
                    dm.crewSlots[4 * t + c] = Slot("Crew", ship.transform, "0 / 4", true, tm.registerPlayerAsCrew, t * 100 + c * 10).gameObject;
                }
            }
            Button("Spectate", teams.transform, "Spectate", tm.Spectate);
            var lockGo = Ui("Private", teams.transform);
            tm.lockToggle = lockGo.AddComponent<Toggle>();
            // The toggle's bool is dropped; PlayerLockSlot runs with no argument.
            Tools.AddVoidPersistentListener(tm.lockToggle.onValueChanged, tm.PlayerLockSlot);
            var list = Ui("PlayerList", panel.transform);
            // The player list is tagged "playerList".
            list.tag = "playerList";

            // the popup menus of a player list entry
            var aiMenu = Popup("AIMenu", lobby.transform);
            // The Remove button passes the AI popup itself to emptyAISlot.
            Tools.AddObjectPersistentListener(Button("Remove", aiMenu.transform, "Remove AI").onClick, tm.emptyAISlot, aiMenu);
            // Each ship button passes its index, 0 to 3, to ChangeAIShip and shows that design's
            // name.
            for (int i = 0; i < 4; i++) Tools.AddIntPersistentListener(Button("Ship" + (i + 1), aiMenu.transform, gmd.aiShips[i].name).onClick, aiMenu.ChangeAIShip, i);
            tm.AIOptions = aiMenu.gameObject;
            var kick = Popup("KickMenu", lobby.transform);
            Button("Kick", kick.transform, "Kick", kick.KickCrewMate);
            tm.kickPlayerOptions = kick.gameObject;
            var invite = Popup("InviteMenu", lobby.transform);
            Button("Invite", invite.transform, "Invite to crew", invite.InviteCrew);
            tm.invitePlayerOptions = invite.gameObject;

            // the chat (kept across the battle)
            var chatGo = Ui("Chat", null, -400, -200, 400, 200);
            var chat = chatGo.AddComponent<ChatManager>();
            chat.chatContainer = Ui("Container", chatGo.transform);
            chat.messagesAnchor = (RectTransform)Ui("Messages", chat.chatContainer.transform).transform;
            chat.chatRects = new RectTransform[8]; chat.chatMessages = new Text[8];
            // chatRects holds the eight line label rects. chatMessages is created with eight
            // entries here.
            for (int i = 0; i < 8; i++) chat.chatRects[i] = (RectTransform)Label("Line" + i, chat.messagesAnchor).transform;
            chat.ipf = Input("Input", chat.chatContainer.transform, chat.SendChatMessage);
        }

        /// <summary>
        /// `serve [public]`: another copy of the game on this machine hosts the lobby shown here (its own window is not
        /// here): DMManager.host runs for it, and this copy's player sees the server only as a client would.
        /// </summary>
        public static string Serve(bool isPublic)
        {
            DMManager dm = DMManager.mainMenu;
            // It returns "no lobby" when DMManager.mainMenu is null.
            if (dm == null) return "no lobby";
            OtherGame.Serve(() =>
            {
                if (isPublic) dm.serverBrowser.TogglePublicHost(true);
                dm.host();
                // This runs inside the callback given to OtherGame.Serve, after host.
                dm.StopAllCoroutines();   // its connecting animation and menus are on the other window
                dm.attemptingConnectionButton.SetActive(false);
            });
            // After one engine frame, the result is an empty string if a network server is active,
            // otherwise "not serving".
            Engine.Frame();
            return NetworkServer.active ? "" : "not serving";
        }

        /// <summary>
        /// `join ALIAS [VERSION]`: another copy of the game on this machine joins the lobby server as ALIAS with the
        /// default ship: its player (the root object named ALIAS) sends its alias and ship and asks for the lobby state.
        /// </summary>
        public static string Join(string alias, string version)
        {
            // The port comes from the active NetworkManager, or 7777 when there is none.
            var client = OtherGame.Join("localhost", NetworkManager.singleton != null ? NetworkManager.singleton.networkPort : 7777);
            // This waits up to 10 frames for the joined copy's first player controller to have an
            // object.
            for (int i = 0; i < 10 && (client.connection.playerControllers.Count == 0 || client.connection.playerControllers[0].gameObject == null); i++) Engine.Frame();
            // After those frames, a missing controller means the join is reported as refused.
            if (client.connection.playerControllers.Count == 0) return alias + " was not let in";
            var lpm = client.connection.playerControllers[0].gameObject.GetComponent<lobbyPlayerManager>();
            // Naming the root object after the alias is what lets Say find it with
            // GameObject.Find.
            lpm.name = alias;
            lpm.CmdSetAlias(alias);
            lpm.CmdSendShip(AirshipGenerator.TextToSave(Catalog.DefaultShip().bytes));
            // The client sends message 103 with the given version. With no version given, it sends
            // the team manager's own version.
            client.Send(103, new DMTeamManager.requestLobbyState { version = version ?? DMTeamManager.DMTM.version });
            Engine.Frame();
            return "";
        }

        /// <summary>`say ALIAS TEXT`: another copy's player (joined as ALIAS) sends a chat line.</summary>
        public static string Say(string alias, string text)
        {
            var player = GameObject.Find(alias);
            // It fails with "no player" when no object has that name or the object lacks a
            // lobbyPlayerManager.
            if (player == null || player.GetComponent<lobbyPlayerManager>() == null) return "no player " + alias;
            // The chat line is sent through the found player's own lobbyPlayerManager, then one
            // frame runs.
            player.GetComponent<lobbyPlayerManager>().CmdSendChatMessage(text, player);
            Engine.Frame();
            return "";
        }
    }
}
