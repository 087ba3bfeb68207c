/*
 * Plays the launch from the hangar and the lobby jobs through typed shell commands; extra players
 * are added with join and act through call, rclick and say. The static helpers read the team
 * manager, the active scene, the width of the mass balance bar and the chat lines. Skiff, the part
 * count of the default ship, is the yardstick for every ship carried between the hangar, the lobby
 * and the joining clients. Several tests run 50 frames between seat changes because a change that
 * comes too soon is refused with "You cannot change positions so rapidly".
 */
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The launch from the hangar (H13) and the lobby jobs L1-L8, played through the typed commands.</summary>
    public class LobbyTests : HostTest
    {
        const string MP = "Canvas/Multiplayer/", Teams = "Canvas/Lobby/Teams/", List = "Canvas/Lobby/PlayerList/";

        /// <summary>
        /// Decodes the default ship's bytes once and keeps only its part count, which later asserts
        /// compare with the carried and shown ships.
        /// </summary>
        static readonly int Skiff = AirshipGenerator.TextToSave(Catalog.DefaultShip().bytes).objID.Length;
        static DMTeamManager TM { get { return DMTeamManager.DMTM; } }
        static string Scene { get { return SceneManager.GetActiveScene().name; } }
        /// <summary>
        /// The width reads as team 1's share of a full 128.3: all of it with only team 1 seated,
        /// half with equal ships on both sides, and 0 with only team 2.
        /// </summary>
        static float Bar { get { return ((RectTransform)Shell.Find("Canvas/Lobby/MassBalance/Bar").transform).sizeDelta.x; } }
        static string[] Chat { get { return ChatManager.chatManager.chatMessages.Select(t => t.text).ToArray(); } }
        /// <summary>
        /// Finds a player by GameObject name, the name its join command gave it.
        /// </summary>
        static lobbyPlayerManager P(string name) { return GameObject.Find(name).GetComponent<lobbyPlayerManager>(); }
        /// <summary>
        /// Drops the echoed path and the two characters after it, keeping the printed value.
        /// </summary>
        string Print(string path) { return Run("print " + path).Substring(path.Length + 2); }
        /// <summary>
        /// Opens the menus, clicks Launch and runs 30 frames for the scene change.
        /// </summary>
        void Launch() { Run("press tab", "click Canvas/Menus/Clerical/Launch", "frames 30"); }
        /// <summary>
        /// Starts a server with the given command and joins it at the loopback address, then runs
        /// 60 frames for the connection.
        /// </summary>
        void ServeAndJoin(string serve = "serve") { Run(serve, "type " + MP + "IP 127.0.0.1", "click " + MP + "Join", "frames 60"); }

        /// <summary>
        /// A launch that breaks a build rule stays in the hangar and shows a launch warning. Once
        /// the extra pair is deleted, the launch opens the lobby with the Skiff, shows it in the
        /// background and writes autosave.ship.
        /// </summary>
        [Fact]
        public void H13_LaunchRefusesABrokenRuleAndCarriesTheShipToTheLobby()
        {
            Run("aim 5 -0.5 5", "press lmb");                 // a block apart (and its mirror): more mass than the balloons lift
            Run("press tab", "click Canvas/Menus/Clerical/Launch", "press tab");
            Assert.Equal("hangar", Scene);
            Assert.Equal("Not enough lift", Print("Canvas/HUD/LaunchWarnings/Not enough lift"));
            // One right click at the block's face removes it and its mirror, leaving the Skiff as
            // it was.
            Run("aim 5 0 5", "press rmb");
            Launch();
            Assert.Equal("multiplayerLobby", Scene);
            Assert.Equal(Skiff, localPlayer.localBottle.shipFile.objID.Length);
            Assert.Equal(Skiff, Shell.Find("Background/ShipLocation").GetComponentsInChildren<cubeProps>().Length);
            Assert.True(File.Exists(Path.Combine(DataPath, "autosave.ship")));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void L1_HostsPlaysSingleJoinsByAddressAndLeaves()
        {
            Run("scene multiplayerLobby", "click " + MP + "Host", "frames 5");
            Assert.True(NetworkServer.active);
            Assert.Equal("Start Match interactable", Print("Canvas/MatchStart"));
            Run("click Canvas/Disconnect", "frames 2");
            Assert.False(NetworkServer.active);
            Run("click " + MP + "Single Player", "frames 5");
            Assert.True(NetworkServer.active && NetworkClient.active && lobbyPlayerManager.localLobbyPM != null);
            Assert.Equal("inactive", Print("Canvas/Main"));
            // The join command's own reply is empty: the client gets in before it is refused.
            Assert.Equal("", Run("click Canvas/Disconnect", "frames 2", "serve", "join Old 0.9"));   // let in, then
            Run("frames 5");
            Assert.Null(GameObject.Find("Old"));                  // refused for its other version
            // Sixty frames pass before the next join, which a later test shows is needed after
            // another join.
            Run("frames 60", "type " + MP + "IP 127.0.0.1", "click " + MP + "Join", "frames 60");
            Assert.Equal("Ready Up interactable", Print("Canvas/ReadyUp"));
            Assert.Equal("defaultAlias interactable", Print(List + "defaultAlias"));
            Run("click Canvas/Disconnect", "frames 2");
            Assert.False(NetworkClient.active);
            Run("type " + MP + "IP 10.255.255.1", "click " + MP + "Join", "frames 520");
            Assert.Contains("Could not connect to server: may be offline or on an unconfigured network", Chat);
            Assert.Equal("inactive", Print("Canvas/Connecting"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void L1_JoinWithNoAddressTypedTimesOut()
        {
            Run("scene multiplayerLobby", "click " + MP + "Join", "frames 520");
            Assert.Contains("Could not connect to server: may be offline or on an unconfigured network", Chat);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void L2_PublicServerListShowsJoinsAndRefusesAnotherVersion()
        {
            Run("scene multiplayerLobby", "serve public", "frames 520", "advertise Faraway/0.9 10.0.0.9", "click " + MP + "Servers/Refresh");
            Assert.Equal("In Lobby", Print(MP + "Servers/Content/defaultAlias/Time"));
            Run("click " + MP + "Servers/Content/Faraway");
            Assert.Contains("Version incompatible. Your version: 1.0 Server Version: 0.9", Chat);
            Run("click " + MP + "Servers/Content/defaultAlias", "frames 20");
            Assert.NotNull(lobbyPlayerManager.localLobbyPM);
            Assert.Equal("Ready Up interactable", Print("Canvas/ReadyUp"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void L3_SeatsCrewsLocksInvitesKicksAndTheListFollows()
        {
            Launch();
            ServeAndJoin();
            Run("click " + Teams + "Team1/Ship1/Captain", "join Bob", "call Bob lobbyPlayerManager CmdSendCrewRequest 0 0");
            Assert.Equal("defaultAlias interactable", Print(Teams + "Team1/Ship1/Captain"));
            Assert.Equal("1 / 4 interactable", Print(Teams + "Team1/Ship1/Crew"));
            // Only team 1 has a captain, so the bar is at its full 128.3.
            Assert.Equal(128.3f, Bar, 2);
            Assert.Equal(Color.blue, P("Bob").pb.nameTagBackground.color);
            Run("rclick " + List + "Bob", "click Canvas/KickMenu/Kick");
            Assert.Equal("0 / 4 interactable", Print(Teams + "Team1/Ship1/Crew"));
            Run("call Bob lobbyPlayerManager CmdSendCaptainRequest Bob 1 0", "call Bob lobbyPlayerManager CmdSendLockRequest True", "frames 50");
            // Bob now captains team 2 with the same Skiff, so the bar halves to 64.15.
            Assert.Equal(64.15f, Bar, 2);
            Run("click " + Teams + "Team2/Ship1/Crew");
            Assert.Contains("This crew is private", Chat);
            // The 50 frames after the unlock and invite spread them from the next seat change.
            Run("call Bob lobbyPlayerManager CmdSendLockRequest False", "call Bob lobbyPlayerManager CmdSendCrewInvite LobbyPlayer(Clone)", "frames 50");
            Run("click Chat/Container/Messages/Bob invites you to their crew: click here to join");
            Assert.Equal("1 / 4 interactable", Print(Teams + "Team2/Ship1/Crew"));
            Assert.Equal("No Captain interactable", Print(Teams + "Team1/Ship1/Captain"));
            // The local player left its captain seat to join Bob's crew, so only team 2 is seated.
            Assert.Equal(0f, Bar);
            Run("frames 50", "click " + Teams + "Spectate", "join Cara", "call Cara lobbyPlayerManager CmdSendCrewRequest 1 0");
            // Spectate puts the local player on team -1.
            Assert.Equal(-1, lobbyPlayerManager.localLobbyPM.playerTeamNum);
            Run("call Bob lobbyPlayerManager CmdSpectate");      // the captain abandons: the crew goes too
            Assert.Equal(-1, P("Cara").playerTeamNum);
            Assert.Equal("0 / 4 interactable", Print(Teams + "Team2/Ship1/Crew"));
            // The command is called on the component directly with an objID array of length 0; the
            // next line shows Cara's captain request failing after it.
            P("Cara").CmdSendShip(new saveData2 { objID = new int[0] });   // an empty ship is refused
            Run("call Cara lobbyPlayerManager CmdSendCaptainRequest Cara 0 0");
            Assert.Equal("No Captain interactable", Print(Teams + "Team1/Ship1/Captain"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void L3_WithNoShipFromTheHangarTheBackgroundShowsTheCaptainsShipAndAChosenOne()
        {
            Run("scene multiplayerLobby");
            ServeAndJoin();
            Run("join Bob", "call Bob lobbyPlayerManager CmdSendCaptainRequest Bob 1 0", "type Chat/Container/Input /getship Bob");
            Assert.Equal(Skiff, Shell.Find("Background/ShipLocation").GetComponentsInChildren<cubeProps>().Length);
            Run("click Canvas/Disconnect", "frames 2");
            ServeAndJoin();
            Run("join Bob", "call Bob lobbyPlayerManager CmdSendCaptainRequest Bob 1 0", "click " + Teams + "Team2/Ship1/Crew");
            Assert.Equal(Skiff, Shell.Find("Background/ShipLocation").GetComponentsInChildren<cubeProps>().Length);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void L4_AICaptainsAreAddedChangedAndRemoved()
        {
            Run("scene multiplayerLobby", "click " + MP + "Host", "frames 50");
            Run("rclick " + Teams + "Team1/Header", "click Canvas/SlotMenu/AddAI", "frames 50", "rclick " + Teams + "Team2/Header", "click Canvas/SlotMenu/AddAI");
            Assert.Equal("AI Captain interactable", Print(Teams + "Team2/Ship1/Captain"));
            Assert.Equal(64.15f, Bar, 2);
            Run("frames 50", "rclick " + List + "AI Captain", "click Canvas/AIMenu/Heavy");
            Assert.Equal(1, TM.teamCaptains[0][0].GetComponent<AILobbyPlayer>().ship);
            // With a heavier ship on team 1, the expected width is 333 / 506 × 128.3.
            Assert.Equal(333f / 506f * 128.3f, Bar, 2);          // the heavier design on team 1
            Run("frames 50", "rclick " + List + "AI Captain", "click Canvas/AIMenu/Remove", "frames 1");
            Assert.Equal("No Captain interactable", Print(Teams + "Team1/Ship1/Captain"));
            // One object tagged ai remains: the team 2 captain.
            Assert.Single(GameObject.FindGameObjectsWithTag("ai"));
            Assert.Equal(0f, Bar);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void L5_ModeMapShipsPerTeamAndServerSettings()
        {
            string settings = Path.Combine(DataPath, "ServerSettings.txt");
            // gameMode 1 and map 1 are written before the host starts, which makes the host show
            // Ridgeline.
            File.WriteAllText(settings, JsonUtility.ToJson(new ServerInfo { gameMode = 1, map = 1 }));
            Run("scene multiplayerLobby", "click " + MP + "Host", "frames 50");
            Assert.Equal("Ridgeline", Print("Canvas/Lobby/Settings/Map"));
            Run("type Canvas/Lobby/Settings/ShipsPerTeam 9");
            // A typed 9 is shown as 4.
            Assert.Equal("4", Print("Canvas/Lobby/Settings/ShipsPerTeam"));
            Run("join Bob", "call Bob lobbyPlayerManager CmdSendCaptainRequest Bob 1 0", "rclick " + Teams + "Team1/Header", "click Canvas/SlotMenu/AddAI",
                "type Canvas/Lobby/Settings/ShipsPerTeam 2", "frames 1");
            // With 2 ships per team, the third ship's slot is hidden.
            Assert.Equal("inactive", Print(Teams + "Team1/Ship3"));
            // a new size empties every seat: the AI captain goes, Bob is seated nowhere
            Assert.Equal(("No Captain interactable", "No Captain interactable", -1), (Print(Teams + "Team1/Ship1/Captain"), Print(Teams + "Team2/Ship1/Captain"), P("Bob").playerTeamNum));
            Assert.Empty(GameObject.FindGameObjectsWithTag("ai"));
            for (int i = 0; i < 3; i++) Run("frames 50", "rclick " + Teams + "Team2/Header", "click Canvas/SlotMenu/AddAI");
            Assert.Equal(2, GameObject.FindGameObjectsWithTag("ai").Length);   // two seats: the third request finds none
            Assert.Equal(0f, Bar);
            // Bob asks for a seat on team index 1, where both seats are held by AI.
            Run("call Bob lobbyPlayerManager CmdSendSmartCaptainRequest 1", "frames 1");
            Assert.Equal("Bob interactable", Print(Teams + "Team2/Ship2/Captain"));   // a full team: the last AI gives up its seat
            Run("choose Canvas/Lobby/Settings/GameMode 2", "frames 1");
            Assert.Equal("Siege 1", Print("Canvas/Lobby/Settings/Map"));
            Assert.Empty(GameObject.FindGameObjectsWithTag("ai"));   // a new mode empties every seat
            Assert.Equal(-1, P("Bob").playerTeamNum);
            var saved = JsonUtility.FromJson<ServerInfo>(File.ReadAllText(settings));
            // Choosing index 2 in the mode dropdown is saved as gameMode 3, with map 0.
            Assert.Equal(3, saved.gameMode);
            Assert.Equal(0, saved.map);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void L6_AJoiningClientReceivesSizeModeMapSeatsAndAICaptains()
        {
            // The ship count and the map are set by direct calls on the server's team manager.
            Run("scene multiplayerLobby", "serve", "call TeamManager DMTeamManager SetShipsPerTeam 3", "call TeamManager DMTeamManager ServerSetMap 1");
            Run("join Bob", "frames 50", "join Cara", "call Bob lobbyPlayerManager CmdSendCaptainRequest Bob 0 1",
                "call Bob lobbyPlayerManager CmdSendLockRequest True", "call Cara lobbyPlayerManager CmdSendCrewRequest 0 1",
                "call Bob lobbyPlayerManager CmdRequestAI 1", "frames 50", "join Dave", "frames 50");
            var got = OtherGame.Received(GameObject.Find("Dave")).Where(m => m.msgType == 104 || m.msgType == 108).ToList();
            // The size message comes first, before the three seat messages.
            Assert.Equal(new short[] { 108, 104, 104, 104 }, got.Select(m => m.msgType));
            var size = got[0].ReadMessage<DMTeamManager.LobbySize>();
            Assert.Equal((3, 1, 1), (size.SPT, size.gm, size.map));
            var seats = got.Skip(1).Select(m => m.ReadMessage<DMTeamManager.returnLobbyState>()).ToList();
            Assert.Equal(("Bob", 0, 1, -1, true, Skiff), (seats[0].player.name, seats[0].teamNum, seats[0].captainNum, seats[0].crewNum, seats[0].crewLocked, seats[0].ship.objID.Length));
            Assert.Equal(("Cara", 0, 1, 1), (seats[1].player.name, seats[1].teamNum, seats[1].captainNum, seats[1].crewNum));
            Assert.Equal((true, 1, 0, 0), (seats[2].isAI, seats[2].teamNum, seats[2].captainNum, seats[2].aiShip));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void L7_ReadyUnreadyCountdownAndLaunch()
        {
            Launch();
            ServeAndJoin("serve public");   // a public server launches as a private one does
            Run("click " + Teams + "Team1/Ship1/Captain", "join Bob", "call Bob lobbyPlayerManager CmdSendCaptainRequest Bob 1 0", "click Canvas/ReadyUp");
            Assert.Equal("Ready Up interactable", Print("Canvas/ReadyUp"));   // not before a minute in the lobby
            Run("frames 3000");
            // After 3000 frames the lobby timer reads 3:58.
            Assert.Equal("3:58", Print("Canvas/Lobby/Timer"));
            Run("click Canvas/ReadyUp");
            Assert.Equal("Unready interactable", Print("Canvas/ReadyUp"));
            Run("click Canvas/ReadyUp");
            Assert.Equal("Ready Up interactable", Print("Canvas/ReadyUp"));
            Run("click Canvas/ReadyUp", "frames 2");
            Assert.True(lobbyPlayerManager.localLobbyPM.readyToBegin);
            Assert.Equal("multiplayerLobby", Scene);
            Run("call Bob lobbyPlayerManager SendReadyToBeginMessage", "frames 10");
            Assert.Equal("deathmatch", Scene);
            Assert.Equal(2, TM.readyGamePlayerList.Count(g => g.GetComponent<playercontrol>() != null));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void L7_LobbyTimeoutWithOneTeamSeatedGoesToTheHangarWithTheLastShip()
        {
            Launch();
            Run("click " + MP + "Host", "frames 10", "click " + Teams + "Team1/Ship1/Captain");
            // Set directly so that 60 frames are enough to run out the timer.
            TM.lobbyTimer = 299;
            Run("frames 60");
            Assert.Equal("hangar", Scene);
            Assert.Equal(Skiff + "/700", Print("Canvas/HUD/PartCount"));
            Assert.Null(Shell.Find("Canvas/Lobby"));
            // siege's second team takes no player captain: one captain launches, against one of the map's attackers a seat
            Launch();
            ServeAndJoin();
            Run("call TeamManager DMTeamManager ServerSetGameMode 2", "call TeamManager DMTeamManager SetShipsPerTeam 1", "click " + Teams + "Team1/Ship1/Captain");
            TM.lobbyTimer = 299;
            Run("frames 60");
            Assert.Equal("deathmatch", Scene);
            // Runs single frames until the match has started, up to 3000.
            for (int i = 0; i < 3000 && !GMData.GMDataScript.matchStarted; i++) Engine.Frame();
            // Both team numbers 0 and 1 are present among the airships, although only one player
            // captain was seated.
            Assert.Equal(new[] { 0, 1 }, GMData.GMDataScript.allAirships.Select(s => s.GetComponent<shipManager>().team).OrderBy(t => t));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void L8_ChatModeratorCommandsAndMute()
        {
            Run("scene multiplayerLobby", "click " + MP + "Host", "frames 5", "join Bob", "type Chat/Container/Input welcome");
            Run("say Bob /mute 1", "say Bob hello");               // a normal player's command does nothing
            Assert.Contains("welcome", Chat);
            Assert.Contains("Bob: hello", Chat);
            Assert.DoesNotContain("Bob: /mute 1", Chat);
            Run("type Chat/Container/Input /mute 1", "say Bob anyone there?");
            Assert.DoesNotContain("Bob: anyone there?", Chat);
            Run("type Chat/Container/Input /mod Bob", "say Bob I moderate now", "say Bob /mute 0");
            Assert.Contains("Bob: I moderate now", Chat);
            Assert.False(ChatManager.chatManager.mute);
            Assert.Contains("127.0.0.1", TM.serverInfo.moderators);
            Run("type Chat/Container/Input /setstrict 1");       // the server's own command: told through a lobby player
            Assert.Equal(1, TM.strictness);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void LobbyRules_TeamChatJoinWindowBansAndCooldowns()
        {
            Launch();
            ServeAndJoin();
            // Bob joins 50 frames before Cara, and Dan comes straight after Cara.
            Run("join Bob", "frames 50", "join Cara", "join Dan");   // a second join within a second is turned away
            Assert.Null(GameObject.Find("Dan"));
            Run("call Bob lobbyPlayerManager CmdSendCaptainRequest Bob 0 0", "click " + Teams + "Team1/Ship1/Crew", "click " + Teams + "Team1/Ship2/Crew");
            Assert.Contains("You cannot change positions so rapidly", Chat);
            // The second crew click is refused, so the local player stays on team 0 with Bob.
            Assert.Equal(0, lobbyPlayerManager.localLobbyPM.playerTeamNum);
            ChatManager.RecieveMessage("to team two", P("Bob").gameObject, 1);   // a battle team message (commands.CmdSendChatMessage)
            ChatManager.RecieveMessage("to team one", P("Bob").gameObject, 0);
            Assert.DoesNotContain("Bob: to team two", Chat);
            Assert.Contains("Bob: to team one", Chat);
            // T is pressed outside the shell, and one frame is run before typing.
            Input.Press("t");
            Run("frames 1", "type Chat/Container/Input team talk in the lobby");   // no battle team here: it goes to all
            Assert.Contains("defaultAlias: team talk in the lobby", Chat);
            // Every player joins from this address, so the ban applies to the next join.
            TM.serverInfo.ipBans = new[] { "127.0.0.1" };
            Run("frames 50", "join Eve");
            Assert.Null(GameObject.Find("Eve"));
            TM.serverInfo.moderators = new[] { "127.0.0.1" };   // moderators are let in even when banned
            Run("frames 50", "join Eve");
            Assert.NotNull(GameObject.Find("Eve"));
            Assert.Empty(Engine.Errors);
        }
    }
}
