/*
 * Plays whole battles through the host: each test reaches a match through Launch as a player
 * would, then drives it with held keys, mouse aim, frame steps or network messages, and checks
 * ship and player state afterwards. Launch seats this player on the team 0 ship and Bob on the
 * team 1 ship, so the tests read Ship, Me and PC for this side. Most tests end by asserting that
 * Engine.Errors is empty. They join the messages into one string, so a failure lists every logged
 * error at once.
 */
using System;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.StandIn;
using Unity;
using Xunit;

namespace Game.Tests
{
    public class BattleTests : BattleTest
    {
        [Fact]
        public void B1_MatchStartsWithShipsBuiltAtTheirSpawnsAndPlayersAboard()
        {
            bool releasedEarly = false;
            Engine.BeforeUpdate += () => releasedEarly |= GMData.GMDataScript != null && GMData.GMDataScript.matchStarted && GameObject.FindGameObjectsWithTag("newNode").Length > 0;
            Launch(Skiff());
            Assert.Equal("", string.Join("\n", Engine.Errors.Select(e => e.Message)));
            Assert.True(GMData.GMDataScript.matchStarted);
            Assert.False(releasedEarly);
            var ships = GMData.GMDataScript.allAirships;
            Assert.Equal(2, ships.Count);
            // Both ships carry the default skiff, since Launch is given Skiff() and Bob takes the
            // default ship, so each ship must have as many live parts as the fresh save has
            // objIDs.
            int parts = Skiff().objID.Length;
            for (int team = 0; team < 2; team++)
            {
                var ship = ships.Single(s => s.GetComponent<shipManager>().team == team);
                Assert.True(Vector3.Distance(DeathmatchScene.SpawnPoint(team, 0), ship.transform.position) < 1);
                Assert.Equal(parts, ship.GetComponent<shipProps>().parts.Count(p => p != null && p.alive));
                Assert.False(ship.GetComponent<shipManager>().isAI);
            }
            // Bob's battle player is not the lobby object itself; it is the first player
            // controller on the connection behind Bob's lobby player.
            var bob = GameObject.Find("Bob").GetComponent<NetworkLobbyPlayer>().connectionToClient.playerControllers[0].gameObject;
            Assert.Equal(ships.Single(s => s.GetComponent<shipManager>().team == 1), bob.GetComponent<playercontrol>().homeShip);
            Assert.Equal(1, bob.GetComponent<playerHP>().team);
            Assert.Equal(ships.Single(s => s.GetComponent<shipManager>().team == 0), Ship);
            Assert.Equal(Ship.transform, PC.activePlatform);
            Assert.True(Vector3.Distance(Ship.GetComponent<shipProps>().controlStation.transform.position, Me.transform.position) < 2);
            Assert.False(PC.movementOverride || PC.lookOverride);
            Assert.Equal(UI_HUDManager.hudState.hud, UI_HUDManager.HUDCanvas.huds);
        }

        [Fact]
        public void B2_WalkingAboard()
        {
            // The skiff's cells above y = 0 are kept, minus its cannon and ballast, and a new deck
            // is laid at y = 0: x 22..26 by z 23..26 gives 5 × 4 = 20 hull cells. The parts under
            // test sit on or beside it.
            var cells = Catalog.SkiffCells().Where(c => c.Value.y > 0 && c.Key != Catalog.Cannon && c.Key != Catalog.Ballast).ToList();
            for (int x = 22; x <= 26; x++) for (int z = 23; z <= 26; z++) cells.Add(new(Catalog.Hull, V(x, 0, z)));
            foreach (var b in new[] { V(24, 2, 23), V(24, 2, 24), V(22, 2, 23) }) cells.Add(new(Catalog.Balloon, b));
            cells.Add(new(Catalog.Propeller, V(24, 0, 22))); cells.Add(new(Catalog.Rudder, V(24, 0, 27)));
            cells.Add(new(Catalog.Door, V(22, 1, 25))); cells.Add(new(Catalog.ScrapBox, V(26, 1, 25)));
            cells.Add(new(Catalog.DeployableLadder, V(24, 1, 27))); cells.Add(new(Catalog.Ladder, V(26, 1, 24))); cells.Add(new(Catalog.Hull, V(27, 1, 24)));
            Launch(Catalog.Save(cells));
            // a door opens and closes
            var door = PartAt(V(22, 1, 25)).GetComponent<Door>();
            // The player stands on the deck cell next to the door at (22,1,25) and aims at x =
            // 22.45, which is inside the door cell on the player's side, at height 1.2.
            WalkTo(V(23, 0, 25)); Look(V(22.45f, 1.2f, 25));
            // The 160 frames give the door's animator time to drive its active parameter above
            // 0.9.
            Run("press e", "frames 160");
            Assert.True(door.isActive);
            Assert.True(door.a.GetFloat("active") > 0.9f);
            Look(V(22.45f, 1.2f, 25)); Run("press e");
            Assert.False(door.isActive);
            // held E fills the scrap box (channelled), a short press takes the scrap back (aborted)
            var box = PartAt(V(26, 1, 25)).GetComponent<scrapBox>();
            var inv = Me.GetComponent<playerInventory>();
            inv.scrap = 5;
            WalkTo(V(25, 0, 25)); Look(V(25.55f, 1.2f, 25));
            // The first hold is cut by switching the box off and on while E is still down. The
            // later 60-frame hold must still complete, leaving all 5 scrap in the box and none in
            // the inventory.
            Input.Hold("e", true); Frames(10); box.gameObject.SetActive(false); box.gameObject.SetActive(true); Input.Hold("e", false);   // switched off and on mid-channel
            Look(V(25.55f, 1.2f, 25)); Run("hold e 60");
            Assert.Equal((5f, 0f), (box.scrapCount, inv.scrap));
            // A short press reverses the transfer: the box goes from 5 to 0 and the inventory from
            // 0 to 5.
            Look(V(25.55f, 1.2f, 25)); Run("press e", "frames 2");
            Assert.Equal((0f, 5f), (box.scrapCount, inv.scrap));
            // the deployable ladder lets its rungs down
            var deploy = PartAt(V(24, 1, 27)).GetComponent<deployableLadder>();
            // The ladder at (24,1,27) is used from the deck cell in front of it, (24,0,26). After
            // 100 frames the first rung must hang more than one unit below its part.
            WalkTo(V(24, 0, 26)); Look(V(24, 1.2f, 26.55f)); Run("press e", "frames 100");
            Assert.True(deploy.isActive);
            Assert.True(deploy.rungs[0].transform.localPosition.y < -1);
            // a ladder is climbed onto the block above the deck
            bool climbing = false;
            // The flag is latched on any frame, because by the time WalkTo returns the player may
            // already have left the ladder.
            Engine.BeforeUpdate += () => climbing |= PC.ladderMode;
            WalkTo(V(25, 0, 24));
            // Heights are taken in ship space, so any motion of the ship itself does not count as
            // climbing. The target (27,1,24) is one level above the deck, beyond the ladder at
            // (26,1,24), and the climb must raise the player by more than 0.9.
            float y = Ship.transform.InverseTransformPoint(Me.transform.position).y;
            WalkTo(V(27, 1, 24));
            Assert.True(climbing);
            Assert.True(Ship.transform.InverseTransformPoint(Me.transform.position).y > y + 0.9f);
            // riding the flying ship
            var helm = Ship.GetComponent<shipProps>().controlStation.GetComponent<controlStation>();
            // The player walks back over (25,0,24) to reach the deck again. The point looked at
            // must lie on the control station for E to seat the player, which the next assert
            // checks.
            WalkTo(V(25, 0, 24)); WalkTo(V(24, 0, 25)); Look(V(24, 1.3f, 24.4f)); Run("press e");
            Assert.Equal(Me, helm.user);
            // W is held for 100 frames at the helm, then E is pressed while W is still down.
            // Movement control must return to the player afterwards.
            Input.Hold("w", true); Frames(100); Run("press e"); Input.Hold("w", false);
            Assert.False(PC.movementOverride);
            Frames(20);
            Vector3 shipAt = Ship.transform.position, onDeck = Ship.transform.InverseTransformPoint(Me.transform.position);
            // After 20 settling frames, the ship must move more than 5 units in 100 frames while
            // the player's ship-local position drifts by less than 0.1: the player rides the deck.
            Frames(100);
            Assert.True(Vector3.Distance(shipAt, Ship.transform.position) > 5);
            Assert.True(Vector3.Distance(onDeck, Ship.transform.InverseTransformPoint(Me.transform.position)) < 0.1f);
            Assert.Equal("", string.Join("\n", Engine.Errors.Select(e => e.Message)));
        }

        [Fact]
        public void B3_TheHelmFliesTheShip()
        {
            // A ballast and a balloon are added above it at (24,1,23) and (24,2,23), so the ship
            // has more than one lifting part when one is zeroed later.
            var cells = Catalog.SkiffCells(); cells.Add(new(Catalog.Ballast, V(24, 1, 23))); cells.Add(new(Catalog.Balloon, V(24, 2, 23)));
            Launch(Catalog.Save(cells));
            var sm = Ship.GetComponent<shipManager>();
            var helm = Ship.GetComponent<shipProps>().controlStation.GetComponent<controlStation>();
            Run("aim " + At(helm.transform.position), "press e");
            Assert.Equal(Me, helm.user);
            Assert.True(PC.movementOverride);
            Vector3 start = Ship.transform.position, forward = Ship.transform.forward;
            Input.Hold("w", true); Input.Hold("d", true);
            Frames(200);
            // After 200 frames with W and D held, forward thrust and turn both read exactly 1.
            Assert.Equal((1f, 1f), (sm.fThrust, sm.vTurn));
            Vector3 moved = Ship.transform.position - start;
            // Movement is measured along the forward direction taken at the start. The heading
            // must show a positive yaw about world up of more than 5 degrees.
            Assert.True(Vector3.Dot(moved, forward) > 5);
            Assert.True(Vector3.SignedAngle(forward, Ship.transform.forward, Vector3.up) > 5);
            var dial = helm.GetComponentInChildren<speedometer>().dial.transform;
            // Both instruments must react: the speedometer dial is turned more than 10 degrees and
            // the manometer Blend is above 0.
            Assert.True(Quaternion.Angle(Quaternion.identity, dial.localRotation) > 10);
            Assert.True(helm.GetComponentInChildren<manometer>().controller.GetFloat("Blend") > 0);
            Input.Hold("w", false); Input.Hold("d", false); Input.Hold("space", true);
            float y = Ship.transform.position.y;
            Frames(100);
            // Releasing W and D drops thrust and turn back to 0, while holding Space sets lift to
            // 1, and the ship must rise more than 2 units in 100 frames.
            Assert.Equal((0f, 0f, 1f), (sm.fThrust, sm.vTurn, sm.uLift));
            Assert.True(Ship.transform.position.y > y + 2);
            // a ballast at 0 hp gives no lift; the other goes on lifting
            sm.sProps.uThrustParts.First().partData.hp = 0; y = Ship.transform.position.y;
            Frames(50);
            Assert.True(Ship.transform.position.y > y + 1);
            Input.Hold("space", false);
            // A second E press leaves the helm: it has no user and movement control returns.
            Run("press e");
            Assert.Null(helm.user);
            Assert.False(PC.movementOverride);
            Assert.Equal("", string.Join("\n", Engine.Errors.Select(e => e.Message)));
        }

        [Fact]
        public void B11_PositionMessagesMoveTheFollowerCopies()
        {
            NetworkClient other = null;
            // While Launch waits in the lobby, a second copy joins on the same port, with 60
            // frames on each side to let the connection settle.
            Launch(Skiff(), () => { Frames(60); other = OtherGame.Join("localhost", NetworkManager.singleton.networkPort); Frames(60); });
            var crewmate = other.connection.playerControllers[0].gameObject;
            // the other copy's player takes the helm: that copy drives the ship, this one follows it
            crewmate.GetComponent<playercontrol>().CmdGiveOwnership(Ship);
            Frames(5);
            Vector3 to = Ship.transform.position + Ship.transform.forward * 1.5f;
            Quaternion turned = Ship.transform.rotation * Quaternion.Euler(0, 20, 0);
            // All three messages carry the same network timestamp. The ids 102, 107 and 110 are
            // each sent with their own message type.
            int now = NetworkTransport.GetNetworkTimestamp();
            other.Send(102, new syncPos.shipPositionMsgClient2Serv { ship = Ship, position = to, rotation = turned, timeOut = now });
            other.Send(107, new syncRot.shipRotationMsgClient2Serv { ship = Ship, rotation = turned, timeOut = now });
            // and its player stands on the ship's deck
            Vector3 deck = Ship.transform.InverseTransformPoint(Me.transform.position) + new Vector3(1, 0, 0);
            other.Send(110, new BattlePlayerSync.PlayerStateMsg { player = crewmate, state = new BattlePlayerSync.PlayerState { relativePlatform = Ship, relativePosition = deck, worldRotation = turned, timeFromClient = now } });
            Frames(150);
            // After 150 frames the ship must sit within 0.1 of the sent position and 10 degrees of
            // the sent rotation. The crewmate must be parented to the ship and stand at the deck
            // point as placed by the ship's new transform.
            Assert.True(Vector3.Distance(to, Ship.transform.position) < 0.1f);
            Assert.True(Quaternion.Angle(turned, Ship.transform.rotation) < 10);
            Assert.Equal(Ship.transform, crewmate.GetComponent<playercontrol>().activePlatform);
            Assert.True(Vector3.Distance(Ship.transform.TransformPoint(deck), crewmate.transform.position) < 0.1f);
            Assert.Equal("", string.Join("\n", Engine.Errors.Select(e => e.Message)));
        }

        [Fact]
        public void N1_NetworkSerializersRoundTrip()
        {
            // Launch is needed first so that Ship and Me exist for the GameObject array and the
            // player state's platform.
            Launch(Skiff());
            var save = Skiff();
            // Slot 3 is changed so the round trip carries a value that differs from the catalog
            // skiff.
            save.savedWeaponGroups[3] = 2;
            var state = new BattlePlayerSync.PlayerState { relativePosition = new Vector3(1, 2, 3), relativePlatform = Ship, worldRotation = Quaternion.Euler(0, 90, 0), timeFromClient = -5, timeFromServer = 77 };
            var w = new NetworkWriter();
            // The reader is sequential, so reads must follow this exact write order. The values
            // include a negative int, one above the 16-bit range, a large negative float and a
            // null GameObject entry.
            GeneratedNetworkCode._WriteArrayInt32_None(w, new[] { 1, -2, 300000 });
            GeneratedNetworkCode._WriteArraySingle_None(w, new[] { 0.5f, -1e6f });
            GeneratedNetworkCode._WriteArrayGameObject_None(w, new[] { Ship, Me, null });
            GeneratedNetworkCode._WritesaveData2_None(w, save);
            GeneratedNetworkCode._WritePlayerState_BattlePlayerSync(w, state);
            GeneratedNetworkCode._WriteArrayInt32_None(w, null);
            var r = new NetworkReader(w.ToArray());
            Assert.Equal(new[] { 1, -2, 300000 }, GeneratedNetworkCode._ReadArrayInt32_None(r));
            Assert.Equal(new[] { 0.5f, -1e6f }, GeneratedNetworkCode._ReadArraySingle_None(r));
            Assert.Equal(new[] { Ship, Me, null }, GeneratedNetworkCode._ReadArrayGameObject_None(r));
            var s2 = GeneratedNetworkCode._ReadsaveData2_None(r);
            // Every public field of saveData2 is cast to IEnumerable and compared element by
            // element, so each field must be a collection or the cast throws.
            foreach (var f in typeof(saveData2).GetFields()) Assert.Equal((System.Collections.IEnumerable)f.GetValue(save), (System.Collections.IEnumerable)f.GetValue(s2));
            Assert.Equal(state, GeneratedNetworkCode._ReadPlayerState_BattlePlayerSync(r));
            Assert.Empty(GeneratedNetworkCode._ReadArrayInt32_None(r));
        }
    }
}
