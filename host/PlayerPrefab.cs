// The battle player prefab (the lobby manager's gamePlayerPrefab) and the prefabs it carries: hand tools,
// the planted boarding charge, the dead body. Laid out as the game's prefab assets: root with the player
// classes, "cam" with playerBrain/cameraControl, "cam/arms" with animationManager, the third-person "skeleton".
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.StandIn;
using static Host.Build;

namespace Host
{
    /// <summary>
    /// Builds the player prefab and the prefabs it uses. Each one is built on its first request and
    /// then kept in a static field, so later calls return the same object until Clear drops them.
    /// </summary>
    public static class PlayerPrefab
    {
        /// <summary>
        /// These tool IDs are also indexes. They index the array Tools returns and the third-person
        /// tool copies that Game makes from it in the same order.
        /// </summary>
        public const int Hammer = 0, Pistol = 1, Charge = 2;
        /// <summary>
        /// Game writes this into playerBrain's "activatableTag" field.
        /// </summary>
        public const string ActivatableTag = "activatable";
        static GameObject game, effect, body, charge;
        static GameObject[] tools;
        /// <summary>
        /// Scenes.Register calls this, so a restart through Shell.Start after Engine.Reset rebuilds
        /// every prefab instead of returning the cached ones.
        /// </summary>
        internal static void Clear() { game = effect = body = charge = null; tools = null; }

        /// <summary>
        /// Every prefab in this class is made by handing a builder delegate to Engine.BuildAsset.
        /// </summary>
        static GameObject Asset(Func<GameObject> make) { return Engine.BuildAsset(make); }

        /// <summary>
        /// Makes a cube object with `slots` white materials, each named after the object plus its
        /// index. For example, Box("head", ..., 3) gets the materials head0, head1 and head2.
        /// </summary>
        static GameObject Box(string name, Transform parent, Vector3 pos, int slots = 1)
        {
            var g = Go(name, parent, pos, typeof(MeshFilter), typeof(MeshRenderer));
            g.GetComponent<MeshFilter>().sharedMesh = Catalog.Cube();
            var mats = new Material[slots];
            for (int i = 0; i < slots; i++) mats[i] = Mat(name + i, Color.white);
            g.GetComponent<MeshRenderer>().sharedMaterials = mats;
            return g;
        }

        /// <summary>The hit/miss effect the tools leave (a short-lived particle object).</summary>
        public static GameObject Effect() { return effect ?? (effect = Asset(() => Go("hitEffect", null, typeof(ParticleSystem)))); }

        /// <summary>Hand tools by toolID: hammer (melee + repair), pistol (firearm + repair), boarding charge.</summary>
        public static GameObject[] Tools()
        {
            // Cached: the three tools are built once.
            if (tools != null) return tools;
            // Effect is built first because every tool copies the `effect` field into its five
            // hit-result slots, and that field would still be null otherwise.
            Effect();
            // Shared builder for the three tools: a one-slot box carrying a component of `type`,
            // which is cast to toolBase and filled from the arguments. `gun` sets both the firearm
            // flag and a spread of 0.5 instead of 0.
            Func<string, int, Type, float, float, float, bool, GameObject> tool = (name, id, type, dmg, reach, repair, gun) => Asset(() =>
            {
                var g = Box(name, null, Vector3.zero);
                var t = (toolBase)g.AddComponent(type);
                t.toolID = id; t.damage = dmg; t.reach = reach; t.fatness = 0.1f; t.armorPen = 2; t.repairVal = repair; t.firearm = gun; t.spread = gun ? 0.5f : 0;
                t.heldPosition = new Vector3(0.3f, -0.3f, 0.5f); t.heldRotation = Vector3.zero;
                // All five hit-result slots of every tool point at the one effect prefab.
                t.a1HitSuccess = t.a1HitFail = t.a1HitMiss = t.a2HitSuccess = t.a2HitFail = effect;
                return g;
            });
            // The array order must match toolID (Hammer 0, Pistol 1, Charge 2), because callers
            // index this array and its copies by ID.
            tools = new[]
            {
                tool("Hammer", Hammer, typeof(toolBase), 20, 1.8f, 20, false),
                tool("Pistol", Pistol, typeof(toolBase), 15, 60, 10, true),
                tool("Boarding Charge", Charge, typeof(BoardingCharge), 0, 1.8f, 0, false),
            };
            return tools;
        }

        /// <summary>The planted boarding charge (commands.dropables[0]).</summary>
        public static GameObject Dropable()
        {
            // The planted charge is a cube with a NetworkIdentity. Game puts it in
            // commands.dropables as the only entry.
            return charge ?? (charge = Asset(() => { var g = Box("Planted Charge", null, Vector3.zero); g.AddComponent<NetworkIdentity>(); return g; }));
        }

        /// <summary>
        /// Fills the PlayerDummy fields named here, through Set, with new empty children of g: a
        /// captain band, a mustache, three helmets, two right legs and a right foot. Both the dead
        /// body and the third-person skeleton use it.
        /// </summary>
        static void Dummy(GameObject g, PlayerDummy d)
        {
            Set(d, "captainBand", Go("captainBand", g.transform));
            Set(d, "mustache", Go("mustache", g.transform));
            Set(d, "helmets", new[] { Go("helmet0", g.transform), Go("helmet1", g.transform), Go("helmet2", g.transform) });
            Set(d, "rightLegs", new[] { Go("leg0", g.transform), Go("leg1", g.transform) });
            Set(d, "rightFoot", Go("foot", g.transform));
        }

        /// <summary>
        /// The dead body is a PlayerDummy with a Rigidbody. Game stores it in playerHP's "deadBody"
        /// field.
        /// </summary>
        static GameObject DeadBody()
        {
            return body ?? (body = Asset(() =>
            {
                var g = Go("deadBody", null, typeof(PlayerDummy), typeof(Rigidbody));
                Dummy(g, g.GetComponent<PlayerDummy>());
                return g;
            }));
        }

        /// <summary>
        /// The tool, dropable and dead-body prefabs and the two eye materials are built before the
        /// Asset builder runs. The builder then only wires references to objects that already
        /// exist.
        /// </summary>
        public static GameObject Game()
        {
            if (game != null) return game;
            var toolPrefabs = Tools();
            var drop = Dropable();
            var dead = DeadBody();
            var eyes = new[] { Mat("blueEyes", Color.blue), Mat("redEyes", Color.red) };
            // The assignment inside the return caches the player prefab for later calls.
            return game = Asset(() =>
            {
                var root = new GameObject("Player", typeof(CharacterController), typeof(NetworkIdentity), typeof(playerHP), typeof(playercontrol),
                    typeof(commands), typeof(playerInventory), typeof(playerCrewManager), typeof(syncPlayerPos), typeof(ActivePlatformFinder));
                root.tag = "Player"; root.layer = 17;
                var cc = root.GetComponent<CharacterController>();
                cc.height = 1.5f; cc.radius = 0.3f; cc.center = Vector3.zero;
                root.GetComponent<NetworkIdentity>().localPlayerAuthority = true;
                root.GetComponent<commands>().dropables = new[] { drop };

                // first-person camera, the arms and their hands
                var cam = Go("cam", root.transform, new Vector3(0, 0.6f, 0), typeof(Camera), typeof(UnityStandardAssets.ImageEffects.SunShafts), typeof(playerBrain), typeof(cameraControl));
                // Tagged MainCamera so that Camera.main, which Shell's Aim and KeepAim use, can
                // resolve to this camera.
                cam.tag = "MainCamera";
                var fp = Go("fpCam", cam.transform, typeof(Camera));
                var arms = Go("arms", cam.transform, typeof(Animator), typeof(animationManager));
                var a = arms.GetComponent<Animator>();
                // Of the arm states, only idle gets the "idle" tag. The attack1 and attack2 states
                // each also get a "hit" event.
                a.AddState("idle", null, 1).tag = "idle";
                foreach (var t in new[] { "attack1", "attack2" }) { a.AddState(t, t, 0.4f); a.AddEvent(t, 0.2f, "hit"); }
                a.AddState("equip", "equipTool", 0.3f);
                a.AddState("reload", "reloadRevolver", 0.8f);
                var am = arms.GetComponent<animationManager>();
                am.a = a;
                am.rightHand = Go("rightHand", arms.transform, new Vector3(0.3f, -0.3f, 0.4f));
                // The left hand mirrors the right hand across x. It goes in by field name through
                // Set, whereas rightHand is assigned directly.
                Set(am, "leftHand", Go("leftHand", arms.transform, new Vector3(-0.3f, -0.3f, 0.4f)).transform);
                var cctl = cam.GetComponent<cameraControl>();
                // cameraControl receives the main camera, the fpCam child camera and the arms
                // animator.
                cctl.cam = cam.GetComponent<Camera>(); cctl.fpCam = fp.GetComponent<Camera>(); cctl.anim = a;
                Set(cam.GetComponent<playerBrain>(), "activatableTag", ActivatableTag);

                // the third-person body others see
                var skel = Go("skeleton", root.transform, new Vector3(0, -0.75f, 0), typeof(Animator), typeof(thirdPersonAnimationManager), typeof(PlayerDummy));
                var sa = skel.GetComponent<Animator>();
                sa.AddState("idle", null, 1).tag = "idle";
                sa.AddState("hit", "hit", 0.4f);
                var tpam = skel.GetComponent<thirdPersonAnimationManager>();
                tpam.a = sa;
                tpam.playerDummy = skel.GetComponent<PlayerDummy>();
                Dummy(skel, tpam.playerDummy);
                // One empty, inactive child of the skeleton per tool prefab, named after it, so
                // tpam.tools[i] lines up with toolID i.
                tpam.tools = Array.ConvertAll(toolPrefabs, t => { var g = Go(t.name, skel.transform); g.SetActive(false); return g; });
                // Four renderers with 2, 3, 2 and 4 material slots. Index 0, the body, is also
                // used as playercontrol's rend.
                tpam.ColorableRends = new Renderer[]
                {
                    Box("body", skel.transform, new Vector3(0, 0.75f, 0), 2).GetComponent<Renderer>(), Box("head", skel.transform, new Vector3(0, 1.4f, 0), 3).GetComponent<Renderer>(),
                    Box("armL", skel.transform, new Vector3(-0.3f, 0.8f, 0), 2).GetComponent<Renderer>(), Box("armR", skel.transform, new Vector3(0.3f, 0.8f, 0), 4).GetComponent<Renderer>()
                };

                var pc = root.GetComponent<playercontrol>();
                // `skeleton` and `TPSkele` are the same third-person object.
                pc.cam = cam; pc.skeleton = pc.TPSkele = skel; pc.rend = tpam.ColorableRends[0];

                var hp = root.GetComponent<playerHP>();
                // The nameplate hangs from an anchor 1.2 units above the root, and playerHP holds
                // both the anchor and the nameplate.
                var anchor = Go("uiAnchor", root.transform, new Vector3(0, 1.2f, 0));
                Set(hp, "deadBody", dead); Set(hp, "uiAnchor", anchor.transform);
                Set(hp, "nameplate", Go("nameplate", anchor.transform, typeof(TMPro.TextMeshPro)).GetComponent<TMPro.TextMeshPro>());
                // These playerHP fields are set by name through Set with the constants shown.
                Set(hp, "pc", pc); Set(hp, "cc", cc); Set(hp, "slowMod", 0.01f); Set(hp, "npSize", 0.02f); Set(hp, "angleFade", 0.3f);
                Set(hp, "damageSlowRecoverySpeed", 0.05f);
                // Only two eye materials are set, blue at index 0 and red at index 1.
                hp.hpMax = 100; hp.TeamEyeColors = eyes;
                return root;
            });
        }
    }
}
