using System;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.StandIn;

namespace Game.Tests
{
    /// <summary>Battle tests: the match is reached as a player reaches it, then played with the player's keys.</summary>
    public abstract class BattleTest : HostTest
    {
        protected static GameObject Me { get { return playercontrol.localPC; } }
        protected static playercontrol PC { get { return Me.GetComponent<playercontrol>(); } }
        protected static GameObject Ship { get { return PC.homeShip; } }
        protected static void Frames(int n) { Engine.Frames(n); }
        protected static saveData2 Skiff() { return AirshipGenerator.TextToSave(Catalog.DefaultShip().bytes); }
        protected static Vector3 V(float x, float y, float z) { return new Vector3(x, y, z); }
        protected static string At(Vector3 p) { return FormattableString.Invariant($"{p.x} {p.y} {p.z}"); }
        /// <summary>A point given in the save's hangar cells, on the ship.</summary>
        protected static Vector3 OnShip(Vector3 cell)
        {
            var sp = Ship.GetComponent<shipProps>().parts[0];
            return Ship.transform.TransformPoint(sp.transform.localPosition + cell - Cell(sp));
        }
        static Vector3 Cell(shipPart sp)
        {
            var s = DMTeamManager.DMTM.captainShips[0];
            return new Vector3(s.posx[sp.partNum], s.posy[sp.partNum], s.posz[sp.partNum]);
        }
        /// <summary>The ship's part at a hangar cell.</summary>
        protected static GameObject PartAt(Vector3 cell) { return Ship.GetComponent<shipProps>().parts.First(p => Cell(p) == cell).gameObject; }
        protected void Look(Vector3 cell) { Run("aim " + At(OnShip(cell))); }
        const float Sensitivity = 100;
        /// <summary>Walks to a point above a hangar cell: turns toward it with the mouse and walks forward.</summary>
        protected static void WalkTo(Vector3 cell, int maxFrames = 200)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                Vector3 d = OnShip(cell) - Me.transform.position;
                d.y = 0;
                if (d.magnitude < 0.1f) break;
                float turn = Vector3.SignedAngle(Me.transform.forward, d, Me.transform.up);
                Input.SetAxis("Mouse X", turn / (Sensitivity * Time.fixedDeltaTime));
                Input.SetAxis("Vertical", Mathf.Abs(turn) < 45 ? Mathf.Min(1, d.magnitude * 2) : 0);
                Engine.Frame();
            }
            Input.SetAxis("Mouse X", 0); Input.SetAxis("Vertical", 0);
            Engine.Frame();
        }

        /// <summary>
        /// As a player does: launches from the hangar (with this ship in the bottle it carries), joins the lobby another copy serves, takes team 1's
        /// first captain seat; Bob (another copy) captains team 2's first seat (or the team and seat bobSeat names) with the default ship; both ready, the match starts.
        /// </summary>
        protected void Launch(saveData2 ship, Action inLobby = null, string bobSeat = "1 0")
        {
            PlayerPrefs.SetFloat("sensitvity", Sensitivity);
            Run("press tab", "click Canvas/Menus/Clerical/Launch", "frames 30");
            localPlayer.localBottle.shipFile = ship;
            Run("serve", "type Canvas/Multiplayer/IP 127.0.0.1", "click Canvas/Multiplayer/Join", "frames 60");
            inLobby?.Invoke();
            Run("click Canvas/Lobby/Teams/Team1/Ship1/Captain", "join Bob", "call Bob lobbyPlayerManager CmdSendCaptainRequest Bob " + bobSeat, "frames 30");
            DMTeamManager.DMTM.lobbyTimer = 61;   // a minute in the lobby: ready is allowed
            Run("click Canvas/ReadyUp", "frames 2", "call Bob lobbyPlayerManager SendReadyToBeginMessage");
            for (int i = 0; i < 3000 && (GMData.GMDataScript == null || !GMData.GMDataScript.matchStarted); i++) Engine.Frame();
        }
    }
}
