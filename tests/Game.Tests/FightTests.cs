using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using C = Host.Catalog;
using SS = shipManager.disabledStatus;

namespace Game.Tests
{
    /// <summary>Fighting (B5-B8, B10): the weapons, tools and HUD used from the keys against Bob's ship (the default one).</summary>
    public class FightTests : BattleTest
    {
        static readonly Quaternion Ahead = Quaternion.Euler(0, 180, 0), Up = Quaternion.Euler(90, 0, 0);
        // Bob's ship and its parts by save index (Catalog.SkiffCells)
        const int EHull = 0, EMidHull = 1, ERearHull = 2, EFrontHullL = 3, EFrontHullR = 5, ERespawn = 7, EEngine = 8, EPropeller = 11, EEngineBalloon = 14;
        static GameObject Enemy { get { return GMData.GMDataScript.allAirships.First(s => s != Ship); } }
        static shipPart EnemyPart(int i) { return Enemy.GetComponent<shipProps>().parts[i]; }
        static GameObject Bob { get { return GameObject.Find("Bob").GetComponent<NetworkLobbyPlayer>().connectionToClient.playerControllers[0].gameObject; } }
        static T Hud<T>(string path) where T : Component { return GameObject.Find("Canvas/HUD/" + path).GetComponent<T>(); }
        static float Width(string bar) { return Hud<RectTransform>(bar).sizeDelta.x; }

        /// <summary>Bob's ship comes alongside and holds there (on our heading unless turned): its part i at the point.</summary>
        static void Bring(int i, Vector3 at, bool hold = true, Quaternion? turn = null)
        {
            var rb = Enemy.GetComponent<Rigidbody>();
            Enemy.transform.rotation = turn ?? Ship.transform.rotation;
            Enemy.transform.position += at - EnemyPart(i).transform.position;
            rb.velocity = rb.angularVelocity = Vector3.zero; rb.isKinematic = hold;
        }
        static Vector3 Fwd { get { return Ship.transform.forward; } }

        /// <summary>The default ship with more parts: (part, x, y, z, weapon group, turned).</summary>
        static saveData2 Design(params (int id, float x, float y, float z, int group, Quaternion? rot)[] extra) { return Design(C.SkiffCells(), extra); }
        static saveData2 Design(List<KeyValuePair<int, Vector3>> cells, params (int id, float x, float y, float z, int group, Quaternion? rot)[] extra)
        {
            cells.AddRange(extra.Select(e => new KeyValuePair<int, Vector3>(e.id, V(e.x, e.y, e.z))));
            var s = C.Save(cells);
            for (int i = 0; i < extra.Length; i++)
            {
                int k = s.objID.Length - extra.Length + i;
                Quaternion q = extra[i].rot ?? Quaternion.identity;
                s.savedWeaponGroups[k] = extra[i].group; s.rotx[k] = q.x; s.roty[k] = q.y; s.rotz[k] = q.z; s.rotw[k] = q.w;
            }
            return s;
        }
        static (int, float, float, float, int, Quaternion?) P(int id, float x, float y, float z, int group = 0, Quaternion? rot = null) { return (id, x, y, z, group, rot); }
        // the default ship with a hull row ahead (beside the rudder) and these on it (at x 23 and 25), lifted by three more balloons
        static saveData2 Fore(params (int, float, float, float, int, Quaternion?)[] parts)
        {
            return Design(new[] { P(C.Hull, 23, 0, 25), P(C.Hull, 25, 0, 25), P(C.Balloon, 25, 2, 24), P(C.Balloon, 23, 2, 25), P(C.Balloon, 25, 2, 25) }.Concat(parts).ToArray());
        }
        void TakeHelm() { Run("aim " + At(Ship.GetComponent<shipProps>().controlStation.transform.position), "press e"); }

        [Fact]
        public void B5_HelmGroupsFireRailgunCannonAndMissile()
        {
            Launch(Fore(P(C.Railgun, 23, 1, 25, 2), P(C.Lens, 23, 1, 26), P(C.Lens, 23, 1, 27), P(C.Lens, 23, 1, 28), P(C.Missiles, 25, 1, 25, 3, Ahead)));
            TakeHelm();
            // key 3: the railgun charges for 2 s, then its beam, focused by the two lenses in its path (220), breaks a 200 hp respawn chamber
            var rail = PartAt(V(23, 1, 25)).GetComponent<railGun>();
            Bring(ERespawn, rail.transform.position + Fwd * 20 + Ship.transform.right * 2);
            Run("press 3", "frames 60");
            Assert.True(rail.a.GetCurrentAnimatorStateInfo(0).IsTag("charging"));
            Assert.Equal(200f, EnemyPart(ERespawn).hp);
            Run("frames 45", "press 3");
            Assert.False(EnemyPart(ERespawn).alive);
            Assert.True(EnemyPart(EMidHull).alive);
            // key 1: the default ship's cannon fires astern and hits
            var cannon = PartAt(V(25, 1, 24)).GetComponent<fixedCannon>();
            Bring(EFrontHullR, cannon.transform.position - Fwd * 20);
            Run("press 1", "frames 20", "press 1");
            Assert.Equal(40f, EnemyPart(EFrontHullR).hp);
            // key 4: a missile fired past Bob's ship turns onto its engine
            var launcher = PartAt(V(25, 1, 25)).GetComponent<fixedCannon>();
            Bring(EEngine, launcher.transform.position + Fwd * 80 + Ship.transform.right * 6);
            float engine = EnemyPart(EEngine).hp;
            Run("press 4", "frames 3", "press 4", "frames 80");
            Assert.True(EnemyPart(EEngine).hp < engine);
            // Bob's shot breaks our engine: at efficiency 0 the railgun's reload stands still
            Bob.GetComponent<commands>().CmdDamagePart(Ship.GetComponent<shipProps>().engines.Single().gameObject, 1000);
            Run("frames 2");
            Assert.Equal((0f, 0f), (Ship.GetComponent<shipManager>().efficiency, rail.a.GetFloat("ReloadSpeed")));
            Assert.Equal("", string.Join("\n", Engine.Errors.Select(e => e.Message)));
        }

        [Fact]
        public void B5_TurretHarpoonRamAndSmoke()
        {
            Launch(Fore(P(C.Turret, 24, 1, 26, 0, Ahead), P(C.Hull, 24, 0, 26), P(C.HarpoonGun, 23, 1, 25, 0, Ahead), P(C.Smoke, 25, 1, 25, 1), P(C.Ram, 24, 0, 27, 0, Up)));
            // the turret: E mounts it, the mouse swings it, lmb and rmb fire its guns, R reloads both, E again leaves it
            var tur = PartAt(V(24, 1, 26)).GetComponent<turret>();
            WalkTo(V(24, 0, 25)); Look(V(24, 1, 25.6f)); Run("press e");
            Assert.Equal((Me, true), (tur.user, PC.lookOverride));
            Run("axis Mouse X 50", "frames 10", "axis Mouse X 0", "frames 20");
            Assert.True(tur.swivel.transform.localEulerAngles.y > 20);
            Vector3 aim = -tur.g1.transform.forward;
            Bring(EPropeller, tur.g1.transform.position + aim * 20, true, Quaternion.LookRotation(aim));
            Run("hold lmb 2", "frames 60");
            Assert.False(EnemyPart(EPropeller).alive);
            Run("hold rmb 2");
            Assert.Equal((true, false), (tur.g1.cloaded, tur.g2.cloaded));
            Run("frames 60", "press r");
            Assert.Equal((false, false), (tur.g1.cloaded, tur.g2.cloaded));
            Run("frames 160");
            Assert.Equal((true, 4), (tur.g2.cloaded, tur.g2.a.GetInteger("Magazine")));
            Run("press e");
            Assert.Equal((null, false), (tur.user, PC.lookOverride));
            // key 1: the harpoon latches on, reels the ships together, and a double tap lets go
            TakeHelm();
            var poon = PartAt(V(23, 1, 25)).GetComponent<fixedCannon>().p.GetComponent<Harpoon>();
            Bring(EHull, poon.c.transform.position + Fwd * 20);
            Run("press 1", "frames 30");
            Assert.Equal((true, Enemy.transform), (poon.pooned, poon.transform.parent));
            float gap = Vector3.Distance(Ship.transform.position, Enemy.transform.position);
            Run("frames 100");
            Assert.True(Vector3.Distance(Ship.transform.position, Enemy.transform.position) < gap - 5);
            Run("press 1", "press 1", "frames 2");
            Assert.False(poon.gameObject.activeSelf);
            Run("press 1");
            // key 2: the smoke screen drops smoke from the engine
            var engine = Ship.GetComponent<shipProps>().engines.Single();
            var smoke = engine.GetComponentInChildren<SphereCollider>(true);
            Run("press 2", "frames 2", "press 2");
            Assert.Equal((null, true, true), (smoke.transform.parent, smoke.enabled, smoke.GetComponent<ParticleSystem>().isPlaying));
            // the ram breaks what Bob's ship drives onto it (its propeller went to the turret: the hull behind comes first)
            Bring(EMidHull, PartAt(V(24, 0, 27)).transform.position + Fwd * 3, false);
            Enemy.GetComponent<Rigidbody>().velocity = -Fwd * 10;
            Run("frames 25");
            Assert.False(EnemyPart(EMidHull).alive);
            Assert.True(PartAt(V(24, 0, 27)).GetComponent<shipPart>().hp < 300);   // it struck and took recoil: the smoke it passed through did not use up its cooldown
            // Bob takes the turret after us: it follows his aim at its own pace (turnSpeed a frame), not twice that
            Bob.GetComponent<commands>().CmdTurretMountRequest(tur.gameObject);
            Run("frames 10");
            Quaternion from = tur.swivel.transform.localRotation;
            Bob.GetComponent<commands>().CmdRotateTurret(tur.gameObject, Quaternion.Euler(0, tur.swivel.transform.localEulerAngles.y - 10, 0));
            Run("frames 1");
            Assert.InRange(Quaternion.Angle(from, tur.swivel.transform.localRotation), 1, tur.turnSpeed + 0.1f);
            Assert.Equal("", string.Join("\n", Engine.Errors.Select(e => e.Message)));
        }

        [Fact]
        public void B6_HitsBreakPartsCutOffWhatHungOnThemAndDisableTheShip()
        {
            // a gatling on the deck, pointing up (key 2)
            Launch(Design(P(C.Gatling, 24, 1, 23, 1, Up), P(C.Balloon, 25, 2, 24)));
            TakeHelm();
            var gatling = PartAt(V(24, 1, 23));
            Bring(ERearHull, gatling.transform.position + Vector3.up * 3);   // Bob's ship overhead: the hull under its engine above the gun
            shipPart hull = EnemyPart(ERearHull), engine = EnemyPart(EEngine), balloon = EnemyPart(EEngineBalloon);
            Run("press 2", "frames 150");
            Assert.Equal(100f, hull.hp);   // still spooling up
            for (int i = 0; i < 300 && hull.hp == 100; i++) Frames(1);
            Assert.InRange(hull.hp, 1, 99);
            Assert.Equal(hull.hp / 100, hull.GetComponent<MeshRenderer>().materials[0].GetFloat("_Lightness"), 3);
            for (int i = 0; i < 300 && hull.alive; i++) Frames(1);
            Assert.False(hull.alive || hull.gameObject.activeSelf);
            // the shots go on into the engine; when it breaks, the balloon on it (never hit) goes with it
            for (int i = 0; i < 400 && engine.alive; i++) { Assert.Equal(50f, balloon.hp); Frames(1); }
            Assert.False(engine.alive || balloon.alive);
            Run("press 2");
            var sm = Enemy.GetComponent<shipManager>();
            Assert.Equal(0, sm.pressureMax);
            Assert.Equal(SS.grounded | SS.pressureless, sm.shipState & (SS.grounded | SS.pressureless));
            Assert.Equal("", string.Join("\n", Engine.Errors.Select(e => e.Message)));
        }

        [Fact]
        public void B7_PlayerHealthDeathAndRespawn()
        {
            Launch(Skiff());
            var hp = Me.GetComponent<playerHP>();
            Assert.Equal((100f, 200f, "100"), (hp.hp, Width("HP/Bar"), Hud<Text>("HP/Counter").text));
            // Bob's pistol hits (his copy sends the damage), then a fall from the deck to the ground
            Bob.GetComponent<playerHP>().CmdSendDamage(30, Me);
            Assert.Equal((70f, 140f), (hp.hp, Width("HP/Bar")));
            Run("axis Vertical 1", "frames 40", "axis Vertical 0", "frames 150");
            Assert.True(Me.transform.position.y < 2);
            Assert.InRange(hp.hp, 30, 60);
            Assert.Equal(hp.hp * 2, Width("HP/Bar"), 3);
            // death (the menus' Suicide): controls locked until the home ship's respawn chamber takes the player back after the wait
            Run("press tab", "click Canvas/Menus/Suicide", "frames 150");
            Assert.True(PC.movementOverride);
            Run("press tab", "click Canvas/Menus/Suicide");   // a second Suicide while dead is refused: the menus stay open
            Assert.Equal(UI_HUDManager.hudState.menus, UI_HUDManager.HUDCanvas.huds);
            Run("press tab");
            var pod = Ship.GetComponent<shipProps>().reconPods.Single();
            Run("frames 150");
            Assert.False(PC.movementOverride);
            Assert.True(Vector3.Distance(pod.transform.TransformPoint(pod.respawnPosition), Me.transform.position) < 1.5f);
            Assert.InRange(hp.hp, 101, 200);   // respawned with extra hp that wears off
            Assert.Equal((200f, hp.hp.ToString("0")), (Width("HP/Bar"), Hud<Text>("HP/Counter").text));
            // he walks off, and no second respawn takes him back
            Run("axis Horizontal -1", "frames 15", "axis Horizontal 0");
            Vector3 walked = Me.transform.position;
            Run("frames 300");
            Assert.True(Vector3.Distance(walked, Me.transform.position) < 0.1f);
            // Bob's hit that leaves him 1 hp is no kill of Bob's, his next one is; the chamber takes him back again
            var bobsRow = GMData.GMDataScript.scoreBoard[Bob.GetComponent<commands>().scoreboardPosition];
            Bob.GetComponent<playerHP>().CmdSendDamage(hp.hp - 1, Me);
            Assert.Equal(0, bobsRow.Sum(e => e.playerKill));
            Bob.GetComponent<playerHP>().CmdSendDamage(1, Me);
            Assert.Equal(1, bobsRow.Sum(e => e.playerKill));
            Run("frames 300");
            Assert.False(PC.movementOverride);
            // with the chamber broken, the next death is final
            Me.GetComponent<commands>().CmdDamagePart(pod.gameObject, 1000);
            Run("press tab", "click Canvas/Menus/Suicide", "frames 5");
            Assert.True(PC.movementOverride && PC.lookOverride);
            Assert.True(GameObject.Find("Canvas").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("youDied"));
            Assert.Contains(GameObject.Find("Chat").GetComponentsInChildren<Text>(true), t => t.text.StartsWith("No suitable respawn chamber"));
            Assert.Equal("", string.Join("\n", Engine.Errors.Select(e => e.Message)));
        }

        [Fact]
        public void B8_ToolsHitRepairAndPlantCharges()
        {
            // a deck 5 x 3 with the tool cabinet and the charge locker on its sides
            var cells = new List<KeyValuePair<int, Vector3>>();
            for (int x = 22; x <= 26; x++) for (int z = 23; z <= 25; z++) cells.Add(new(C.Hull, V(x, 0, z)));
            Launch(Design(cells, P(C.Propeller, 24, 0, 22), P(C.Rudder, 24, 0, 26), P(C.Helm, 24, 1, 24), P(C.Respawn, 22, 1, 23), P(C.Ballast, 22, 1, 24),
                P(C.ToolCabinet, 22, 1, 25), P(C.Engine, 26, 1, 23), P(C.ChargeLocker, 26, 1, 24), P(C.Balloon, 22, 2, 23), P(C.Balloon, 22, 2, 24),
                P(C.Balloon, 22, 2, 25), P(C.Balloon, 26, 2, 23), P(C.Balloon, 26, 2, 24), P(C.Hull, 26, 1, 25), P(C.Balloon, 26, 2, 25)));
            var inv = Me.GetComponent<playerInventory>();
            var cabinet = PartAt(V(22, 1, 25)).GetComponent<toolCabinent>();
            WalkTo(V(23, 0, 25)); Look(V(22.45f, 1.2f, 25)); Run("press e", "frames 20");
            Assert.Equal((3, PlayerPrefab.Hammer), (cabinet.toolCount, PC.activeTool.toolID));
            // hammer blows on Bob's ship (brought alongside astern) dent it and give scrap; one on Bob himself hurts him
            WalkTo(V(24, 0, 23)); Look(V(24, 1.4f, 21));
            Bring(EFrontHullL, PC.cam.transform.position + PC.cam.transform.forward * 1.2f);
            var part = EnemyPart(EFrontHullL);
            Run("press lmb", "frames 25", "press lmb", "frames 25");
            Assert.Equal((60f, 1f), (part.hp, inv.scrap));
            Assert.Equal((10f, "1.0"), (Width("Scrap/Bar"), Hud<Text>("Scrap/Counter").text));
            Bob.transform.position = PC.cam.transform.position + PC.cam.transform.forward * 0.8f;
            Run("press lmb", "frames 25");
            Assert.Equal(80f, Bob.GetComponent<playerHP>().hp);
            Bob.transform.position += Vector3.down * 30; Enemy.transform.position += Vector3.up * 30;   // both away
            // our deck hull hit by Bob's shot: rmb repairs it for one scrap
            var deck = PartAt(V(23, 0, 23)).GetComponent<shipPart>();
            Bob.GetComponent<commands>().CmdDamagePart(deck.gameObject, 50);
            Look(V(23.2f, 0.5f, 23)); Run("press rmb", "frames 25");
            Assert.Equal((70f, 0f, 0f), (deck.hp, inv.scrap, Width("Scrap/Bar")));
            // a boarding charge from the locker is planted on Bob's ship and leaves the hand
            var locker = PartAt(V(26, 1, 24)).GetComponent<toolCabinent>();
            WalkTo(V(25, 0, 23)); WalkTo(V(25, 0, 24)); Look(V(25.55f, 1.2f, 24)); Run("press e", "frames 20");
            Assert.Equal((3, PlayerPrefab.Charge, inv.tools[1]), (locker.toolCount, PC.activeTool.toolID, PC.activeTool));
            WalkTo(V(25, 0, 23)); WalkTo(V(24, 0, 23)); Look(V(24, 1.4f, 21));
            Bring(EFrontHullL, PC.cam.transform.position + PC.cam.transform.forward * 1.2f);
            Run("press lmb", "frames 25");
            Assert.Single(part.transform.Cast<Transform>(), t => t.name.StartsWith("Planted Charge"));
            Assert.Equal((null, null), (inv.tools[1], PC.activeTool));
            // the hammer goes back into its cabinet
            Enemy.transform.position += Vector3.up * 30;
            WalkTo(V(23, 0, 24)); WalkTo(V(23, 0, 25)); Run("press alpha1", "frames 20"); Look(V(22.45f, 1.2f, 25)); Run("press e");
            Assert.Equal((4, null), (cabinet.toolCount, inv.tools[0]));
            Assert.False(Hud<Image>("Tools/Slot0/Icon").enabled);
            Assert.Equal("", string.Join("\n", Engine.Errors.Select(e => e.Message)));
        }

        [Fact]
        public void B8_PistolFromItsLockerShootsAtRange()
        {
            Launch(Fore(P(C.PistolLocker, 23, 1, 25)));
            WalkTo(V(24, 0, 25)); Look(V(23.45f, 1.2f, 25)); Run("press e", "frames 20");
            Assert.Equal(PlayerPrefab.Pistol, PC.activeTool.toolID);
            Look(V(24, 1.4f, 35));
            Bring(EPropeller, PC.cam.transform.position + PC.cam.transform.forward * 10);   // Bob's ship ahead, far past a swing's reach
            Run("press lmb", "frames 25");
            Assert.Equal(45f, EnemyPart(EPropeller).hp);
            // a shot into the open sky leaves its miss effect at the pistol's reach along the shot
            Look(V(24, 40, 35)); Run("press lmb", "frames 25");
            Assert.Contains(Engine.SceneObjects(), g => g.name == "hitEffect(Clone)" && Mathf.Abs(Vector3.Distance(PC.cam.transform.position, g.transform.position) - 60) < 1);
            Assert.Equal("", string.Join("\n", Engine.Errors.Select(e => e.Message)));
        }

        [Fact]
        public void B10_CrosshairModesHitMarkerAndHudStates()
        {
            Launch(Fore(P(C.Turret, 24, 1, 26, 0, Ahead), P(C.Hull, 24, 0, 26), P(C.ScrapBox, 23, 1, 25), P(C.Hull, 25, 1, 25)));
            GameObject hud = Shell.Find("Canvas/HUD"), menus = Shell.Find("Canvas/Menus");
            var ch = CrosshairManager.crosshair;
            // tab opens the menus (cursor free) and closes them
            Run("press tab");
            Assert.Equal((false, true, CursorLockMode.None, true), (hud.activeSelf, menus.activeSelf, Cursor.lockState, Cursor.visible));
            Run("press tab");
            Assert.Equal((true, false, CursorLockMode.Locked, false), (hud.activeSelf, menus.activeSelf, Cursor.lockState, Cursor.visible));
            // additive: an activatable in sight widens the brackets, a channel turns them, bursts push them out and fade
            WalkTo(V(24, 0, 25)); Look(V(24, 8, 40));
            Assert.Equal(10f, ch.rBracket.anchoredPosition.x);
            Look(V(23.45f, 1.2f, 25)); Frames(1);
            Assert.Equal((15f, "Empty"), (ch.rBracket.anchoredPosition.x, ch.actText.text));
            Input.Hold("e", true); Frames(20);
            Assert.InRange(ch.rPivot.localEulerAngles.z, 50, 90);
            Input.Hold("e", false); Frames(2);
            Run("call Canvas/HUD/Crosshair CrosshairManager addBloom 1 1");
            Assert.InRange(ch.rBracket.anchoredPosition.x, 20, 25);
            Run("frames 60");
            Assert.Equal(15f, ch.rBracket.anchoredPosition.x);
            // turret: the brackets follow its guns' heat; a hit shows the marker, which fades
            var tur = PartAt(V(24, 1, 26)).GetComponent<turret>();
            Look(V(24, 1, 25.6f)); Run("press e");
            Assert.False(ch.dot.activeSelf);
            Vector3 aim = -tur.g1.transform.forward;
            Bring(EPropeller, tur.g1.transform.position + aim * 20, true, Quaternion.LookRotation(aim));
            Run("hold lmb 2", "frames 10");
            Assert.True(ch.hitMarkerTicks[0].color.a > 0.5f);
            Assert.True(ch.lBracket.anchoredPosition.x < -11);
            Run("frames 50");
            Assert.Equal(0f, ch.hitMarkerTicks[0].color.a);
            Run("press e");
            Assert.True(ch.dot.activeSelf);
            // static: the brackets stay where they are
            Run("call Canvas/HUD/Crosshair CrosshairManager setBloomMode static");
            float x = ch.rBracket.anchoredPosition.x;
            foreach (var at in new[] { V(23.45f, 1.2f, 25), V(24, 8, 40) }) { Look(at); Frames(1); Assert.Equal(x, ch.rBracket.anchoredPosition.x); }
            Assert.Equal("", string.Join("\n", Engine.Errors.Select(e => e.Message)));
        }

        [Fact]
        public void WeaponRules_EarlyReloadNeedsBothGunsHarpoonsSnapSlowRamsDoNothing()
        {
            Launch(Fore(P(C.Turret, 24, 1, 26, 0, Ahead), P(C.Hull, 24, 0, 26), P(C.HarpoonGun, 23, 1, 25, 0, Ahead), P(C.Hull, 25, 1, 25), P(C.Ram, 24, 0, 27, 0, Up)));
            var tur = PartAt(V(24, 1, 26)).GetComponent<turret>();
            WalkTo(V(24, 0, 25)); Look(V(24, 1, 25.6f)); Run("press e", "hold lmb 2", "press r");
            Assert.Equal((false, true), (tur.g1.cloaded, tur.g2.cloaded));
            Assert.False(tur.g2.a.GetCurrentAnimatorStateInfo(0).IsTag("reloading"));
            Run("press e");
            TakeHelm();
            // Bob's ship drifting onto the ram slower than its threshold is not hurt
            Bring(EPropeller, PartAt(V(24, 0, 27)).transform.position + Fwd * 2, false);
            Enemy.GetComponent<Rigidbody>().velocity = -Fwd * 3;
            Run("frames 40");
            Assert.Equal(60f, EnemyPart(EPropeller).hp);
            Assert.True(Vector3.Distance(PartAt(V(24, 0, 27)).transform.position, EnemyPart(EPropeller).transform.position) < 1);
            // faster than its threshold the ram breaks Bob's propeller (60 hp) and takes a fifth of that back
            Bring(EPropeller, PartAt(V(24, 0, 27)).transform.position + Fwd * 3, false);
            Enemy.GetComponent<Rigidbody>().velocity = -Fwd * 10;
            Run("frames 25");
            Assert.Equal((false, 288f), (EnemyPart(EPropeller).alive, PartAt(V(24, 0, 27)).GetComponent<shipPart>().hp));
            // a harpoon stretched past its snap length lets go
            var poon = PartAt(V(23, 1, 25)).GetComponent<fixedCannon>().p.GetComponent<Harpoon>();
            Bring(EHull, poon.c.transform.position + Fwd * 20);
            Run("press 1", "frames 30");
            Assert.True(poon.pooned);
            Enemy.transform.position += Fwd * 100;
            Run("frames 2", "press 1");
            Assert.False(poon.gameObject.activeSelf);
            Assert.Equal("", string.Join("\n", Engine.Errors.Select(e => e.Message)));
        }

        [Fact]
        public void B5_MissileFiredFarAheadHomesOntoTheEngine()
        {
            Launch(Fore(P(C.Missiles, 25, 1, 25, 3, Ahead)));
            TakeHelm();
            // nose on the engine of Bob's ship 250 ahead for most of its flight, it stays on course and gets there
            Bring(EEngine, PartAt(V(25, 1, 25)).transform.position + Fwd * 250 - Ship.transform.right * 3 + Vector3.down);
            Run("press 4", "frames 3", "press 4", "frames 400");
            Assert.True(EnemyPart(EEngine).hp < 150);
            Assert.Equal("", string.Join("\n", Engine.Errors.Select(e => e.Message)));
        }
    }
}
