/*
 * Each test launches a ship through BattleTest, then drives parts directly (Activate calls,
 * commands sent as if from a client, key presses) and checks the state that follows. Covered here:
 * scrap moving between a player and a box within their limits, tools going into three inventory
 * slots and back, damage and repair of parts and the chunk a lost part cuts off, the disabled
 * flags a ship collects, and a respawn pod being released when the ship loses pressure.
 */
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using SS = shipManager.disabledStatus;

namespace Game.Tests
{
    /// <summary>The rules inside the battle classes that the later jobs rest on.</summary>
    public class RulesTests : BattleTest
    {
        /// <summary>
        /// Adds a scrap box at (26,0,23) and a tool cabinet at (22,0,23) to the skiff's cells, so
        /// the tests can find them with PartAt at those cells.
        /// </summary>
        void LaunchWithStores()
        {
            var cells = Catalog.SkiffCells();
            cells.Add(new(Catalog.ScrapBox, V(26, 0, 23))); cells.Add(new(Catalog.ToolCabinet, V(22, 0, 23)));
            Launch(Catalog.Save(cells));
        }

        [Fact]
        public void ScrapMovesBetweenPlayerAndBoxWithinTheirLimits()
        {
            LaunchWithStores();
            var box = PartAt(V(26, 0, 23)).GetComponent<scrapBox>();
            var inv = Me.GetComponent<playerInventory>();
            // Six deposits, each from a full inventory; the assert below shows the box stopping at
            // 120 and the inventory ending empty.
            for (int i = 0; i < 6; i++) { inv.scrap = inv.maxScrap; box.Activate(PC.cam); }
            Assert.Equal((120f, 0f), (box.scrapCount, inv.scrap));
            // Depositing into a full box changes neither count.
            inv.scrap = 20; box.Activate(PC.cam);
            Assert.Equal((120f, 20f), (box.scrapCount, inv.scrap));
            Assert.Equal("Inventory Full", box.GetNote());
            // ActivateAbortion withdraws only up to the inventory's room: holding 15 takes 5, so
            // the box goes from 120 to 115 and the inventory to 20.
            inv.scrap = 15; box.ActivateAbortion(PC.cam);
            Assert.Equal((115f, 20f), (box.scrapCount, inv.scrap));
            // At up to 20 per withdrawal, six withdrawals (5×20 + 15) empty the 115; the seventh
            // finds an empty box.
            for (int i = 0; i < 7; i++) { inv.scrap = 0; box.ActivateAbortion(PC.cam); }
            Assert.Equal((0f, 0f), (box.scrapCount, inv.scrap));
            Assert.Equal("Empty", box.GetNote());
            Assert.Equal("0.0", GameObject.Find("Canvas/HUD/Scrap/Counter").GetComponent<Text>().text);
            // the server keeps a box within 0..120 whatever a client asks
            var cmds = Me.GetComponent<commands>();
            // A negative decrement adds scrap, so from 0 the -500 would give 500 and is clamped to
            // 120; the +500 that follows is clamped to 0.
            cmds.CmdDecrementScrap(box.gameObject, -500);
            Assert.Equal(120f, box.scrapCount);
            cmds.CmdDecrementScrap(box.gameObject, 500);
            Assert.Equal(0f, box.scrapCount);
        }

        [Fact]
        public void ToolsArePickedIntoThreeSlotsAndReturned()
        {
            LaunchWithStores();
            var cab = PartAt(V(22, 0, 23)).GetComponent<toolCabinent>();
            var inv = Me.GetComponent<playerInventory>();
            // The first pick takes the cabinet from 4 tools to 3, hides hammers[3] and puts the
            // hammer in slot 0 as the active tool.
            cab.Activate(PC.cam);
            Assert.Equal((3, PlayerPrefab.Hammer), (cab.toolCount, PC.activeTool.toolID));
            Assert.Same(inv.tools[0], PC.activeTool);
            Assert.False(cab.hammers[3].activeSelf);
            Assert.True(GameObject.Find("Canvas/HUD/Tools/Slot0/Icon").GetComponent<Image>().enabled);
            Assert.Equal("Return Tool", cab.GetNote());
            // Activating while a tool is held returns it.
            cab.Activate(PC.cam);
            Assert.Equal(4, cab.toolCount);
            Assert.Null(PC.activeTool);
            Assert.Null(inv.tools[0]);
            // three slots: each pick-up is held, the number key puts it away
            for (int i = 0; i < 3; i++) { cab.Activate(PC.cam); Run("press alpha" + (i + 1)); }
            Assert.Null(PC.activeTool);
            Assert.Equal(1, cab.toolCount);
            // With all three slots full, a further pick takes nothing.
            cab.Activate(PC.cam);
            Assert.Equal(1, cab.toolCount);
            Assert.Null(PC.activeTool);
            Run("press alpha2");
            Assert.Same(inv.tools[1], PC.activeTool);
            cab.Activate(PC.cam);
            Assert.Equal(2, cab.toolCount);
            Assert.Null(inv.tools[1]);
            // dropAll empties every slot and hides slot 0's icon.
            inv.dropAll();
            Assert.True(inv.tools.All(t => t == null));
            Assert.False(GameObject.Find("Canvas/HUD/Tools/Slot0/Icon").GetComponent<Image>().enabled);
        }

        [Fact]
        public void DamageKillsAPartAndTheChunkItCutsOff()
        {
            Launch(Skiff());
            var cmds = Me.GetComponent<commands>();
            var hull = PartAt(V(24, 0, 23)).GetComponent<shipPart>();
            var prop = PartAt(V(24, 0, 22)).GetComponent<shipPart>();
            var rb = Ship.GetComponent<Rigidbody>();
            float mass = rb.mass;
            // 30 damage on 100 hp leaves 70, and the material's _Lightness reads 0.7.
            cmds.CmdDamagePart(hull.gameObject, 30);
            Assert.Equal(70f, hull.hp);
            Assert.Equal(0.7f, hull.GetComponent<MeshRenderer>().materials[0].GetFloat("_Lightness"), 3);
            // Negative damage repairs and stops at full hp: 70 + 50 gives 100, not 120.
            cmds.CmdDamagePart(hull.gameObject, -50);
            Assert.Equal(100f, hull.hp);
            // The prop dies with the hull, so the ship loses its only thrust part and both masses.
            cmds.CmdDamagePart(hull.gameObject, 1000);
            Assert.Equal(0f, hull.hp);
            Assert.False(hull.alive || hull.gameObject.activeSelf);
            Assert.False(prop.alive || prop.gameObject.activeSelf);
            Assert.Empty(Ship.GetComponent<shipProps>().thrustParts);
            Assert.Equal(mass - hull.props.mass - prop.props.mass, rb.mass, 3);
            var alive = Ship.GetComponent<shipProps>().parts.Where(p => p.alive).ToList();
            Assert.Equal(Skiff().objID.Length - 2, alive.Count);
            // A dead part stays at 0 hp under more damage.
            cmds.CmdDamagePart(hull.gameObject, 10);
            Assert.Equal(0f, hull.hp);
        }

        [Fact]
        public void ShipIsFlaggedDisabledWithoutLiftPressureOrPropulsion()
        {
            Launch(Skiff());
            var sm = Ship.GetComponent<shipManager>();
            var cmds = Me.GetComponent<commands>();
            Assert.Equal(SS.none, sm.shipState);
            // 40 damage on the balloon grounds the ship: its lift falls below the rigidbody mass
            // times 10.
            cmds.CmdDamagePart(PartAt(V(23, 2, 23)), 40);
            Assert.Equal(SS.grounded, sm.shipState);
            Assert.True(sm.totalLift < sm.rb.mass * 10);
            // Killing the prop and the engine adds the pressureless and clipped flags, and
            // pressureMax drops to 0.
            cmds.CmdDamagePart(PartAt(V(24, 0, 22)), 1000);
            cmds.CmdDamagePart(PartAt(V(25, 1, 23)), 1000);
            Assert.Equal(SS.grounded | SS.pressureless | SS.clipped, sm.shipState);
            Assert.Equal(0, sm.pressureMax);
            // Efficiency is only recomputed over frames.
            Frames(2);
            Assert.Equal(0f, sm.efficiency);
            // repaired, the balloon lifts again, but the one on the engine fell with it
            cmds.CmdDamagePart(PartAt(V(23, 2, 23)), -40);
            Assert.False(PartAt(V(25, 2, 23)).GetComponent<shipPart>().alive);
            Assert.Equal(1200, sm.totalLift);
        }

        [Fact]
        public void ARespawnChamberIsFreedWhenTheShipLosesPressureInTheWait()
        {
            Launch(Skiff());
            var pod = Ship.GetComponent<shipProps>().reconPods.Single();
            // Suicide puts the player into the wait in the ship's pod, which holds the pod busy.
            Run("press tab", "click Canvas/Menus/Suicide", "frames 50");
            Assert.True(pod.busy);
            Me.GetComponent<commands>().CmdDamagePart(PartAt(V(25, 1, 23)), 1000);   // the engine
            Run("frames 5");
            Assert.True(PC.movementOverride);   // nowhere to come back
            Assert.False(pod.busy);
        }
    }
}
