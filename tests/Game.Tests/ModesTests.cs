using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>AI ships (B4), game modes and the end of a match (B9), and the rules they rest on.</summary>
    public class ModesTests : BattleTest
    {
        [Fact]
        public void B4_AnAICaptainsShipFollowsNavNetPathsToItsTargetAndCirclesIt()
        {
            // team 2's first seat: an AI captain flying the third design (it turns on the spot); Bob takes the second seat
            Launch(Skiff(), () => Run("rclick Canvas/Lobby/Teams/Team2/Header", "click Canvas/SlotMenu/AddAI", "frames 60",
                "rclick Canvas/Lobby/PlayerList/AI Captain", "click Canvas/AIMenu/Ship3"), "1 1");
            GameObject ai = GMData.GMDataScript.allAirships.Single(s => s.GetComponent<shipManager>().isAI);
            AutoPilot pilot = ai.GetComponentInChildren<AutoPilot>();
            Assert.Equal(pilot, ai.GetComponent<shipManager>().aiBrain);
            // the net: a node every 100 units where the cell is clear of the ground, none in the hill north of the middle
            var net = NavNetManager.navNetManager.nodeNetwork;
            var ground = GameObject.FindWithTag("terrain").GetComponent<Terrain>();
            Assert.All(net.Cast<NavNetNode>().Where(n => n != null), n => Assert.True(n.transform.position.y - 50 > ground.SampleHeight(n.transform.position)));
            Assert.Null(net[5, 0, 8]);
            Assert.NotNull(net[5, 0, 5]);
            // it chose the enemy ship and flies a path of net nodes that ends beside it
            Assert.Equal(Ship, pilot.shipToFollow);
            Assert.True(Vector3.Distance(pilot.positionQueue[0], Ship.transform.position) < 100);
            Assert.Contains(pilot.subDest, pilot.positionQueue);
            var paths = new List<Vector3[]> { pilot.positionQueue };
            Engine.BeforeUpdate += () => { if (pilot.positionQueue != paths[^1]) paths.Add(pilot.positionQueue); };
            for (int i = 0; i < 3000 && pilot.strat != "circle"; i++) Engine.Frame();
            Assert.True(pilot.strat == "circle" && paths.Count > 2);   // a new path every 3 s on the way
            // it circles the ship: all round it, within reach
            var sides = new HashSet<int>();
            float farthest = 0;
            for (int i = 0; i < 1600; i++)
            {
                Engine.Frame();
                Vector3 d = Vector3.Scale(ai.transform.position - Ship.transform.position, new Vector3(1, 0, 1));
                sides.Add((int)((Vector3.SignedAngle(Vector3.forward, d, Vector3.up) + 180) / 45) % 8);
                farthest = Mathf.Max(farthest, d.magnitude);
            }
            Assert.True(sides.Count >= 6 && farthest < 100);
            // a path that cannot be found (start and end at the same node while circling) leaves the pilot an empty
            // path, and the next request is still served
            int failed = paths.FindIndex(p => p.Length == 0);
            Assert.InRange(failed, 1, paths.Count - 2);
            // told to go where it already is (the pathfinder idle), it finds no path: an empty one, and the net is left clean
            for (int i = 0; i < 1000 && NavNetManager.navNetManager.pathQueue.Count > 0; i++) Engine.Frame();
            pilot.desiredPosition = pilot.transform.position;
            pilot.SetNewDest();
            Assert.Equal((true, 0), (pilot.travelToDest, pilot.positionQueue.Length));
            Assert.DoesNotContain(net.Cast<NavNetNode>(), n => n != null && n.predecessor != null);
            Assert.Equal("", string.Join("\n", Engine.Errors.Select(e => e.Message)));
        }

        [Fact]
        public void B4_AnAIShipsTurretAimsAtTheShipItFollowsAndFiresUntilItHasNone()
        {
            // team 2's first seat: an AI captain flying the fourth design, the Gunboat, with a turret; Bob takes the second seat
            Launch(Skiff(), () => Run("rclick Canvas/Lobby/Teams/Team2/Header", "click Canvas/SlotMenu/AddAI", "frames 60",
                "rclick Canvas/Lobby/PlayerList/AI Captain", "click Canvas/AIMenu/Ship4"), "1 1");
            turret tur = GMData.GMDataScript.allAirships.Single(s => s.GetComponent<shipManager>().isAI).GetComponentInChildren<turret>();
            bool flying = false; int shots = 0;
            Engine.BeforeUpdate += () => { if (tur.g1.p.gameObject.activeSelf && !flying) shots++; flying = tur.g1.p.gameObject.activeSelf; };
            // it turns its guns toward my ship and fires; my ship loses parts
            Frames(100);
            Vector3 toMe = Ship.transform.position - tur.g1.transform.position;
            Assert.True(tur.isAI && tur.onTarget && Vector3.Angle(-tur.g1.transform.forward, toMe) < 5);
            var parts = Ship.GetComponent<shipProps>().parts;
            for (int i = 0; i < 2000 && parts.All(p => p.alive); i++) Engine.Frame();
            Assert.True(shots > 0 && !parts.All(p => p.alive));
            // my ship is destroyed: with no enemy ship left (Bob's is on its team) the guns fall silent
            var cmds = Me.GetComponent<commands>();
            foreach (var p in parts.Where(p => p.alive)) cmds.CmdDamagePart(p.gameObject, 10000);
            Frames(5 * 50);
            shots = 0;
            Frames(10 * 50);
            Assert.Equal((false, 0), (tur.g1On, shots));
            // a new ship on my team: it follows that one, and when that one is destroyed too it stops again
            AutoPilot pilot = tur.transform.root.GetComponent<shipManager>().aiBrain;
            GameObject next = AirshipGenerator.FileToShip(Skiff(), V(-200, 60, -60), 0, false, null);
            GMData.GMDataScript.ChangeShipTeam(next.GetComponent<shipManager>(), 0);
            Frames(4 * 50);
            Assert.Equal(next, pilot.shipToFollow);
            foreach (var p in next.GetComponent<shipProps>().parts.Where(p => p.alive)) cmds.CmdDamagePart(p.gameObject, 10000);
            Frames(5 * 50);
            Assert.False(pilot.followShip);
            Assert.Equal("", string.Join("\n", Engine.Errors.Select(e => e.Message)));
        }

        static GameObject BobsPlayer { get { return GameObject.Find("Bob").GetComponent<NetworkLobbyPlayer>().connectionToClient.playerControllers[0].gameObject; } }
        static GameObject EnemyShip { get { return GMData.GMDataScript.allAirships.First(s => s.GetComponent<shipManager>().team == 1); } }
        string Print(string path) { return Run("print " + path).Substring(path.Length + 2); }

        [Fact]
        public void B9_ADisabledTeamLosesAfterTheEarlyEndAndThePlayerGoesBackToTheHangarWithTheLastShip()
        {
            Launch(Skiff());
            var g = GMData.GMDataScript;
            // the map's capture points, nobody's yet; a scoreboard row for each player in the team's colour
            Assert.Equal(new[] { -1, -1, -1 }, g.captureBeacons.Select(b => b.owner));
            var rows = Shell.Find("Canvas/Menus/Scoreboard").GetComponentsInChildren<ScoreboardPlayer>(true);
            Assert.Equal(new[] { ("defaultAlias", Color.blue), ("Bob", Color.red) }, rows.Select(r => (r.name.text, r.bg.color)));
            // I hit Bob's ship, mend a block of mine and deal Bob a killing blow: each goes on my scoreboard entries
            var cmds = Me.GetComponent<commands>();
            cmds.CmdDamagePart(EnemyShip.GetComponentInChildren<shipPart>().gameObject, 40);
            GameObject block = PartAt(V(23, 0, 23));
            cmds.CmdDamagePart(block, 30);
            cmds.CmdDamagePart(block, -20);
            Me.GetComponent<playerHP>().CmdSendDamage(1000, BobsPlayer);
            var mine = g.scoreBoard[cmds.scoreboardPosition];
            Assert.Equal((40f, 20f, 1), (mine.Sum(e => e.shipDamageDealt), mine.Sum(e => e.shipDamageRepaired), mine.Sum(e => e.playerKill)));
            // Bob's only ship loses its engine: a disabled team; after the 10 s grace the early end runs 30 s
            cmds.CmdDamagePart(EnemyShip.GetComponentInChildren<engine>().gameObject, 1000);
            var victory = Shell.Find("Canvas/HUD/Victory").GetComponent<Text>();
            Frames(39 * 50);
            Assert.Equal("", victory.text);
            Frames(2 * 50);
            Assert.Equal("Blue Team Wins!", victory.text);
            // the menus open, then the player is sent to the hangar, which loads the ship he launched
            for (int i = 0; i < 600 && SceneManager.GetActiveScene().name != "hangar"; i++) Engine.Frame();
            Frames(2);
            Assert.Equal(Skiff().objID.Length + "/700", Print("Canvas/HUD/PartCount"));
            Assert.Equal("", string.Join("\n", Engine.Errors.Select(e => e.Message)));
        }

        static string Scene { get { return SceneManager.GetActiveScene().name; } }
        static Text Victory { get { return Shell.Find("Canvas/HUD/Victory").GetComponent<Text>(); } }

        [Fact]
        public void OnADedicatedServerThePointsHeldDecideAtTheTimeLimitAndTheServerGoesBackToTheLobby()
        {
            Run("scene multiplayerLobby", "click Canvas/Multiplayer/Host", "frames 50", "call TeamManager DMTeamManager ServerSetMap 1",
                "join Bob", "frames 60", "join Cara", "call Bob lobbyPlayerManager CmdSendCaptainRequest Bob 0 0",
                "call Cara lobbyPlayerManager CmdSendCaptainRequest Cara 1 0", "frames 30");
            DMTeamManager.DMTM.lobbyTimer = 61;
            Run("call Bob lobbyPlayerManager SendReadyToBeginMessage", "call Cara lobbyPlayerManager SendReadyToBeginMessage");
            for (int i = 0; i < 3000 && (GMData.GMDataScript == null || !GMData.GMDataScript.matchStarted); i++) Engine.Frame();
            var g = GMData.GMDataScript;
            // Ridgeline's two points unlock at 3:00 (the chat says when the clock shows it); each is then held by the team whose ship is near
            Assert.Contains("Points unlock at 7:03.", ChatManager.chatManager.chatMessages.Select(t => t.text).First(t => t.StartsWith("Capture")));
            g.matchTime = 180;
            Frames(2);
            Assert.Equal(new[] { (0, Color.blue), (1, Color.red) }, g.captureBeacons.Select(b => (b.owner, b.sprite.color)));
            // the clock runs out with a point each: a tie; the server reloads the lobby 15 s later, ready to host again
            g.matchTime = 700;
            Frames(2);
            Assert.Equal("Tie!", Victory.text);
            Frames(14 * 50);
            Assert.Equal("deathmatch", Scene);
            Frames(2 * 50);
            Assert.Equal(("multiplayerLobby", false), (Scene, NetworkServer.active));
            Assert.True(Shell.Find("Canvas/Multiplayer/Host").activeInHierarchy);
            // (the ClientRpc releasing the local player runs on this dedicated server too, with no local player: no code generator)
            Assert.All(Engine.Errors, e => Assert.Contains("RpcReleaseAllPlayers", e.StackTrace));
        }

        [Fact]
        public void EscortPointsFollowWhoHoldsTheEscortAndItsArrivalEndsTheMatch()
        {
            Launch(Skiff(), () => Run("call TeamManager DMTeamManager ServerSetGameMode 3"));
            var g = GMData.GMDataScript;
            Transform escort = g.captureBeacons[0].t;
            Assert.Equal(V(0, 180, -60), escort.position);          // halfway: 150 of 300 points
            // pushed back to 10 points it is beside my ship: once it unlocks at 0:30 it is mine and each second moves a point on
            g.matchTime = 29;
            g.SetVP(10);
            Frames(6 * 50);
            Assert.Equal((0, Color.blue), (g.captureBeacons[0].owner, g.captureBeacons[0].sprite.color));
            float x = escort.position.x;
            Frames(5 * 50);
            Assert.InRange(escort.position.x - x, 5f, 8f);
            // at 300 points it has reached team 2's end: team 1 wins at once
            g.SetVP(300);
            Frames(1);
            Assert.Equal("Blue Team Wins!", Victory.text);
            Assert.Equal("", string.Join("\n", Engine.Errors.Select(e => e.Message)));
        }

        [Fact]
        public void SiegeAttackersAreTheMapsAIShipsAndWinWhenTheClockRunsOut()
        {
            Launch(Skiff(), () => Run("call TeamManager DMTeamManager ServerSetGameMode 2"), "0 1");
            var ships = GMData.GMDataScript.allAirships.Select(s => s.GetComponent<shipManager>()).ToList();
            Assert.Equal(new[] { false, false }, ships.Where(s => s.team == 0).Select(s => s.isAI));
            var attackers = ships.Where(s => s.team == 1).ToList();
            Assert.True(attackers.All(s => s.isAI));
            Assert.Equal(new[] { 300f, 300f, -100f, 0f }, attackers.Select(s => Mathf.Round(s.transform.position.x)).Concat(attackers.Select(s => Mathf.Round(s.transform.position.z))));
            // ten minutes: the attackers win; the player takes the menu's way back to the hangar
            GMData.GMDataScript.matchTime = 600;
            Frames(60);
            Assert.Equal("Red Team Wins!", Victory.text);
            Run("click Canvas/Menus/Return to hangar", "frames 2");
            Assert.Equal("hangar", Scene);
            Assert.Equal(Skiff().objID.Length + "/700", Print("Canvas/HUD/PartCount"));
            Assert.Equal("", string.Join("\n", Engine.Errors.Select(e => e.Message)));
        }

        [Fact]
        public void SandboxKeysSpawnShipsAtTheSpawnPointsInTurnAndCPutsThePlayerAtTheHelmOfHisOwnShip()
        {
            // the hangar's Sandbox button takes the default ship to the sandbox, which this copy hosts alone
            Run("press tab", "click Canvas/Menus/Clerical/Sandbox", "frames 30");
            var g = GMData.GMDataScript;
            Assert.Equal((GameModesData.GameModes.sand, true), (g.GameMode, NetworkServer.active));
            var spawns = GameObject.FindWithTag("spawnMan").GetComponent<spawnManager>().spawnPoints;
            // Z an AI design on team 2, M my ship as an AI on team 1, N my ship as an AI on team 2: spawn points 2, 3, then 1
            Run("press z", "press m", "press n", "frames 5");
            var ships = Object.FindObjectsOfType<shipManager>();
            Assert.Equal(new[] { (2, 1, AirshipGenerator.TextToSave(Catalog.Cutter().bytes).objID.Length), (3, 0, Skiff().objID.Length), (1, 1, Skiff().objID.Length) }, ships.Select(s => (
                System.Array.FindIndex(spawns, p => Vector3.Distance(p.transform.position, s.transform.position) < 5), s.team, s.GetComponent<shipProps>().parts.Length)));
            Assert.All(ships, s => Assert.True(s.isAI));
            // C: my ship at spawn point 0, on team 1's list, as my home ship, and me at its helm
            Run("press c", "frames 5");
            shipManager mine = Object.FindObjectsOfType<shipManager>().Except(ships).Single();
            Assert.Equal((false, mine.gameObject), (mine.isAI, PC.homeShip));
            Assert.Contains(mine, g.shipManagers[0]);
            Assert.True(Vector3.Distance(Me.transform.position, mine.GetComponent<shipProps>().controlStation.transform.position) < 2);
            // a spawn point a ship holds takes no other: Z (point 2) and C (point 0) again spawn nothing
            Run("press z", "press c", "frames 5");
            Assert.Equal(4, Object.FindObjectsOfType<shipManager>().Length);
            // my hits of 40 and 25 on the N ship and a repair of 20 show on my scoreboard row; 2 scrap fill the bar 20 wide
            var cmds = Me.GetComponent<commands>();
            foreach (float f in new[] { 40f, 25f, -20f }) cmds.CmdDamagePart(ships[2].GetComponent<shipProps>().parts[0].gameObject, f);
            Me.GetComponent<playerInventory>().scrap = 2;
            var row = g.AllScoreboardEntries[0];
            Assert.Equal(("65", "20", 20f), (row.shipDamage.text, row.shipRepair.text, ((RectTransform)Shell.Find("Canvas/HUD/Scrap/Bar").transform).sizeDelta.x));
            // back to the hangar by the menus, without a lobby
            Run("press tab", "click Canvas/Menus/Return to hangar", "frames 2");
            Assert.Equal(("hangar", false), (Scene, NetworkServer.active));
            // (the host's own client has no handler for the ships' position messages 101/106: the engine logs them)
            Assert.All(Engine.Errors, e => Assert.StartsWith("Unknown message ID", e.Message));
        }
    }
}