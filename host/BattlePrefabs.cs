// The battle prefabs: the ship node (NetworkManager.spawnPrefabs[0]) and each catalog part's battle prefab
// (cubeProps.battlePF: shipPart + its part script), with projectiles and the AI modules. Blank meshes.
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.StandIn;
using static Host.Build;

namespace Host
{
    public static class BattlePrefabs
    {
        public const int PartLayer = 8;
        static GameObject node, shot, missile, harpoon, effect;
        internal static void Clear() { node = shot = missile = harpoon = effect = null; }

        static GameObject Asset(Func<GameObject> make) { return Engine.BuildAsset(make); }
        static GameObject Fx(string name, Transform parent, Vector3 pos = default(Vector3)) { return Go(name, parent, pos, typeof(ParticleSystem)); }
        static AudioSource Audio(string name, Transform parent) { var a = Go(name, parent, typeof(AudioSource)).GetComponent<AudioSource>(); a.playOnAwake = false; return a; }
        static GameObject Solid(string name, Transform parent, Vector3 pos, Vector3 size, bool trigger = false, int layer = PartLayer)
        {
            var g = Go(name, parent, pos, typeof(BoxCollider));
            var b = g.GetComponent<BoxCollider>(); b.size = size; b.isTrigger = trigger;
            g.layer = layer;
            return g;
        }

        /// <summary>The ship node every battle ship is built on.</summary>
        public static GameObject ShipNode()
        {
            if (node != null) return node;
            var ai = Asset(() =>
            {
                var a = Go("AutoCaptain", null, typeof(AutoPilot)).GetComponent<AutoPilot>();
                // the autopilot's gains, tuned on the default ship; FindGains scales the start values by each ship's actuators
                a.thrustKP = a.turnPGain = a.rTurnPGain = 0.05f; a.liftKP = 0.1f; a.thrustKD = a.turnDGain = a.rTurnDGain = a.liftKD = 1;
                a.thrustPGainStart = 19; a.turnPGainStart = 0.06f; a.rTurnPGainStart = 6; a.liftPGainStart = 140;
                a.thrustDMult = a.turnDMult = a.rTurnDMult = 20; a.liftDMult = 10;
                return a.gameObject;
            });
            var aiTurret = Asset(() => Go("TurretAI", null, typeof(turretAI)));
            return node = Asset(() =>
            {
                var g = new GameObject("shipNode", typeof(Rigidbody), typeof(NetworkIdentity), typeof(shipProps), typeof(shipManager), typeof(syncPos), typeof(syncRot));
                g.GetComponent<NetworkIdentity>().localPlayerAuthority = true;
                var rb = g.GetComponent<Rigidbody>(); rb.drag = 0.1f; rb.angularDrag = 0.5f;
                var props = g.GetComponent<shipProps>();
                props.blip = Go("blip", g.transform, typeof(SpriteRenderer));
                props.blipRend = props.blip.GetComponent<SpriteRenderer>(); props.TeamColoredParts = new TeamColoredPart[0];
                var sm = g.GetComponent<shipManager>();
                sm.autoCaptainModule = ai; sm.turretAIModule = aiTurret;
                sm.creek = Audio("creek", g.transform); sm.engineHuff = Audio("engineHuff", g.transform); sm.propSpin = Audio("propSpin", g.transform);
                sm.WeaponAudios = new WeaponAudio[4];
                for (int i = 0; i < 4; i++)
                {
                    var group = Go("weaponAudio" + i, g.transform);
                    sm.WeaponAudios[i] = new WeaponAudio { audios = new AudioSource[6] };
                    for (int j = 0; j < 6; j++) sm.WeaponAudios[i].audios[j] = Audio("audio" + j, group.transform);
                }
                Set(sm, "borderControlGain", 0.5f);
                var sp = g.GetComponent<syncPos>();
                sp.kd = 3; // the follower's position seek, damped to settle without swinging
                Set(sp, "velocitySeekGain", 0.5f); Set(sp, "angVelocitySeekGain", 0.5f); Set(sp, "maxAngle", 10f);
                Set(sp, "idealRot", Go("idealRot", g.transform).transform);
                g.GetComponent<syncRot>().damping = 0.5f;
                return g;
            });
        }

        static GameObject Effect() { return effect ?? (effect = Asset(() => Fx("explosion", null))); }

        static GameObject Projectile<T>(string name, int pID, float damage, float speed, float drop, Action<T> extra = null) where T : projectile
        {
            Effect();
            return Asset(() =>
            {
                var g = Go(name, null, typeof(NetworkIdentity), typeof(MeshFilter), typeof(MeshRenderer));
                g.GetComponent<MeshFilter>().sharedMesh = Catalog.Cube();
                var p = g.AddComponent<T>();
                p.pID = pID; p.damage = damage; p.speed = speed; p.drop = drop; p.armorPen = 5; p.blastRadius = 1.5f; p.explosion = effect;
                extra?.Invoke(p);
                return g;
            });
        }
        public static GameObject Shot() { return shot ?? (shot = Projectile<projectile>("cannonShot", 0, 60, 120, 9.8f)); }
        public static GameObject MissileShot()
        {
            return missile ?? (missile = Projectile<Missile>("missile", 22, 120, 40, 0, m =>
            {
                Set(m, "speedOverLifeTime", AnimationCurve.Linear(0, 1, 5, 2)); Set(m, "primeTime", 0.5f);
                Set(m, "tail", Fx("tail", m.transform).GetComponent<ParticleSystem>()); Set(m, "turnSpeed", 300f); Set(m, "maxTurn", 1f);
                m.gameObject.AddComponent<shipPart>().props = new partProps { maxHp = 20, cubeName = "Missile" };
                Set(m.GetComponent<shipPart>(), "standalone", true);
                m.gameObject.AddComponent<BoxCollider>(); m.gameObject.layer = PartLayer;
            }));
        }
        public static GameObject HarpoonShot()
        {
            return harpoon ?? (harpoon = Projectile<Harpoon>("harpoon", 50, 20, 80, 4.9f, h =>
            {
                h.snapLength = 80; h.drawForce = 2000; h.minDraw = 5; h.reelTime = 3;
                h.choke = Go("choke", h.transform).transform; h.anchor = Go("anchor", h.transform).transform;
                h.cord = Go("cord", h.transform, typeof(LineRenderer)).GetComponent<LineRenderer>();
                h.cordSag = AnimationCurve.Linear(0, 0, 1, 0);
                Set(h, "LadderBox", Solid("ladderBox", h.transform, Vector3.zero, Vector3.one * 0.5f, true, 2).transform);
            }));
        }

        // The controller of the cannons: a shot drains the magazine (SMDrainMag); an empty one reloads (SMReload).
        static Animator CannonAnimator(GameObject g, int magazine)
        {
            var a = g.AddComponent<Animator>();
            var reload = ScriptableObject.CreateInstance<SMReload>();
            Set(reload, "magSize", magazine);
            a.SetInteger("Magazine", magazine);
            a.AddState("idle", null, 1).tag = "idle";
            var shoot = a.AddState("shoot", "Fire", 1f, ScriptableObject.CreateInstance<SMDrainMag>());
            shoot.speedParameter = "ReloadSpeed";
            var full = a.AddState("reload", null, 3f, reload);
            full.from = "shoot"; full.tag = "reloading"; full.speedParameter = "ReloadSpeed"; full.condition = x => x.GetInteger("Magazine") <= 0;
            var early = a.AddState("earlyReload", "EarlyReload", 3f, reload);
            early.from = "*"; early.tag = "reloading"; early.speedParameter = "ReloadSpeed";
            return a;
        }

        static void Cannon(fixedCannon c, GameObject projectilePrefab, int magazine)
        {
            var g = c.gameObject;
            c.barrel = Go("barrel", g.transform, typeof(MeshRenderer));
            c.barrel.GetComponent<MeshRenderer>().sharedMaterials = new[] { Mat("barrel", Color.gray) };
            c.p = projectilePrefab.GetComponent<projectile>(); c.cannonShot = projectilePrefab;
            c.smokePuff = Fx("smokePuff", g.transform); c.shells = Fx("shells", g.transform).GetComponent<ParticleSystem>();
            c.longReloadPS = Fx("longReload", g.transform).GetComponent<ParticleSystem>();
            c.reloadAudioGO = Go("reloadAudio", g.transform, typeof(AudioSource));
            c.damage = 60; c.baseAccuracy = 0.02f; c.pressureDraw = 15; c.sp = g.GetComponent<shipPart>();
            c.a = g.GetComponent<Animator>() ?? CannonAnimator(g, magazine);
        }

        static void Turret(turret t, GameObject gun)
        {
            var g = t.gameObject;
            t.swivel = Go("swivel", g.transform); t.ring = Go("ring", t.swivel.transform);
            t.headPostion = Go("head", t.swivel.transform, new Vector3(0, 1, 0.5f)).transform;
            t.anchor1 = Go("anchor1", t.swivel.transform, new Vector3(-0.4f, 0.5f, 0)).transform;
            t.anchor2 = Go("anchor2", t.swivel.transform, new Vector3(0.4f, 0.5f, 0)).transform;
            t.g1Prefab = gun; t.g2Prefab = gun;
            t.pilotDummy = Go("pilotDummy", g.transform, typeof(PlayerDummy));
            var d = t.pilotDummy.GetComponent<PlayerDummy>();
            Set(d, "captainBand", Go("band", t.pilotDummy.transform)); Set(d, "mustache", Go("mustache", t.pilotDummy.transform));
            Set(d, "helmets", new GameObject[0]); Set(d, "rightLegs", new GameObject[0]); Set(d, "rightFoot", Go("foot", t.pilotDummy.transform));
            Set(t, "playerDummy", d);
            // body, head and arms as on the player, with their eye-coloured material slots (1, 2, 1, 3)
            t.pilotRend = Array.ConvertAll(new[] { 2, 3, 2, 4 }, n =>
            {
                var r = Go("pilotRend", t.pilotDummy.transform, typeof(MeshRenderer)).GetComponent<Renderer>();
                r.sharedMaterials = new Material[n];
                return r;
            });
            t.pilotDummy.SetActive(false);
            t.turnSpeed = 90; t.hAngleMax = 90; t.vAngleMaxUpper = 45; t.vAngleMaxLower = 20;
            Set(t, "sp", g.GetComponent<shipPart>()); Set(t, "pressureDraw", 10); Set(t, "reloadable", true);
        }

        // A turret's gun: a fixed cannon made to be mounted (slave mode) on the turret's anchors.
        static GameObject TurretGun()
        {
            var s = Shot();
            return Asset(() =>
            {
                var g = Go("turretGun", null, typeof(NetworkIdentity), typeof(AudioSource), typeof(fixedCannon));
                Cannon(g.GetComponent<fixedCannon>(), s, 4);
                return g;
            });
        }

        static void Tag(GameObject g, string tag) { foreach (var c in g.GetComponentsInChildren<Collider>(true)) if (!c.isTrigger) c.gameObject.tag = tag; }

        /// <summary>Makes each catalog part's battle prefab and links the two (cubeProps.battlePF, shipPart.buildGO).</summary>
        internal static void Link(GameObject[] catalog)
        {
            var tools = PlayerPrefab.Tools();
            var gun = TurretGun();
            var parts = new Action<GameObject>[catalog.Length];
            parts[Catalog.Balloon] = g => Set(g.AddComponent<balloon>(), "dragCoefficient", 1f);
            parts[Catalog.Engine] = g =>
            {
                var e = g.AddComponent<engine>();
                e.partData = g.GetComponent<shipPart>();
                e.ps = Fx("exhaust", g.transform, Vector3.up).GetComponent<ParticleSystem>();
                var smoke = Fx("smoke", g.transform); var sc = smoke.AddComponent<SphereCollider>(); sc.isTrigger = true; sc.enabled = false; sc.radius = 20; smoke.layer = 2;
                Set(e, "smps", smoke.GetComponent<ParticleSystem>());
            };
            parts[Catalog.Propeller] = g =>
            {
                var p = g.AddComponent<propellor>();
                p.partData = g.GetComponent<shipPart>(); p.a = Go("blades", g.transform, typeof(Animator)).GetComponent<Animator>();
                p.thrustDirection = Vector3.forward; Set(p, "pressureDraw", 20);
            };
            parts[Catalog.Rudder] = g =>
            {
                var r = g.AddComponent<rudder>();
                r.rudd = Go("rudd", g.transform); r.buldge = Go("buldge", g.transform).transform;
                r.a = g.AddComponent<Animator>(); r.a.AddBlend("Turn", r.rudd.transform, new Vector3(0, -45, 0)); r.ruddUp = Vector3.up; r.ruddFor = Vector3.forward; r.force = 40; r.draw = 10; r.bGain = 1;
            };
            parts[Catalog.Ballast] = g => { var b = g.AddComponent<ballast>(); b.lift = 150; Set(b, "pressureDraw", 10); };
            parts[Catalog.Respawn] = g =>
            {
                var r = g.AddComponent<reconPod>();
                r.podDoor = Go("podDoor", g.transform); r.particleEmit = Fx("emit", g.transform); r.respawnPosition = new Vector3(0, 1.3f, 0);
            };
            parts[Catalog.Cannon] = g => { g.AddComponent<AudioSource>(); Cannon(g.AddComponent<fixedCannon>(), Shot(), 3); };
            parts[Catalog.Gatling] = g =>
            {
                g.AddComponent<AudioSource>();
                var c = g.AddComponent<fixedGatling>();
                Cannon(c, Shot(), 100);
                c.fireAudioType = 4; c.armorPenetration = 2; c.damage = 4;
                Set(c, "firingPoint", new Vector3(0, 0, -0.6f)); Set(c, "ps", Fx("muzzle", g.transform).GetComponent<ParticleSystem>());
                Set(c, "psT", c.transform.Find("muzzle")); Set(c, "hitPs", Fx("hit", g.transform).GetComponent<ParticleSystem>());
                Set(c, "barrelRend", c.barrel.GetComponent<Renderer>()); Set(c, "speed", 0f);
                var trail = Go("trail", g.transform, typeof(LineRenderer)).GetComponent<LineRenderer>();
                var fade = new Gradient();
                fade.SetKeys(new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) },
                    new[] { new GradientAlphaKey(0, 0), new GradientAlphaKey(0, 0.5f), new GradientAlphaKey(0, 1) });
                trail.colorGradient = fade;
                Set(c, "vaporTrails", new[] { trail });
            };
            parts[Catalog.Turret] = g => Turret(g.AddComponent<turret>(), gun);
            parts[Catalog.Railgun] = g =>
            {
                var r = g.AddComponent<railGun>();
                // its controller: the Fire bool charges, the charge's end fires the beam (StartRecoil), then idle again
                var a = g.AddComponent<Animator>();
                a.AddState("idle", null, 1).tag = "idle";
                a.AddState("charge", "Fire", 2f).tag = "charging";
                a.AddEvent("charge", 2f, "StartRecoil");
                Cannon(r, Shot(), 1);
                r.damagePerLens = new float[] { 100, 150, 220, 300 }; r.armorPenetration = 20; r.blastRadius = 2; r.range = 300;
                r.lExhaustEmitter = Fx("lExhaust", g.transform).GetComponent<ParticleSystem>(); r.rExhaustEmitter = Fx("rExhaust", g.transform).GetComponent<ParticleSystem>();
                Set(r, "firePS", Fx("beam", g.transform).GetComponent<ParticleSystem>());
            };
            parts[Catalog.Lens] = g => { g.AddComponent<railGunLens>(); g.tag = "focuser"; };
            parts[Catalog.Missiles] = g => { g.AddComponent<AudioSource>(); Cannon(g.AddComponent<fixedCannon>(), MissileShot(), 2); };
            parts[Catalog.HarpoonGun] = g => { g.AddComponent<AudioSource>(); Cannon(g.AddComponent<fixedCannon>(), HarpoonShot(), 1); };
            parts[Catalog.Ram] = g =>
            {
                var r = g.AddComponent<Ram>();
                r.speedThreshold = 5; r.damageMultiplier = 10; r.reflectionMultiplier = 0.2f; r.cooldown = 1;
                r.ps = g.AddComponent<ParticleSystem>(); r.aud = g.AddComponent<AudioSource>();
                var t = g.AddComponent<BoxCollider>(); t.isTrigger = true; t.size = Vector3.one * 1.2f;
            };
            parts[Catalog.Helm] = g =>
            {
                Go("wheel", g.transform, new Vector3(0, 0.5f, 0.3f));
                var cs = g.AddComponent<controlStation>();
                cs.a = g.AddComponent<Animator>();
                var man = Go("manometer", g.transform, new Vector3(0.3f, 0.5f, 0), typeof(Animator), typeof(manometer)).GetComponent<manometer>();
                man.controller = man.GetComponent<Animator>(); man.dampTime = 0.3f;
                var speed = Go("speedometer", g.transform, new Vector3(-0.3f, 0.5f, 0), typeof(speedometer)).GetComponent<speedometer>();
                speed.dial = Go("dial", speed.transform);
            };
            parts[Catalog.Smoke] = g => { var s = g.AddComponent<SmokeScreen>(); Set(s, "sp", g.GetComponent<shipPart>()); Set(s, "fluid", Go("fluid", g.transform).transform); };
            parts[Catalog.Ladder] = g =>
            {
                g.GetComponent<BoxCollider>().size = new Vector3(1, 1, 0.1f); g.GetComponent<BoxCollider>().center = new Vector3(0, 0, 0.45f);
                Solid("climb", g.transform, Vector3.zero, new Vector3(1, 1.2f, 1), true, 2).AddComponent<ladder>();
            };
            parts[Catalog.DeployableLadder] = g =>
            {
                var d = g.AddComponent<deployableLadder>();
                d.rungs = new GameObject[3];
                for (int i = 0; i < 3; i++) { d.rungs[i] = Solid("rung" + i, g.transform, new Vector3(0, -0.05f - i, 0.6f), new Vector3(1, 1, 0.6f), true, 2); d.rungs[i].AddComponent<ladder>(); }
                Set(d, "raycastPoint", Go("raycastPoint", g.transform, new Vector3(0, -0.6f, 0.6f)).transform);
            };
            parts[Catalog.Door] = g => { var d = g.AddComponent<Door>(); d.a = g.AddComponent<Animator>(); };
            parts[Catalog.ScrapBox] = g =>
            {
                var s = g.AddComponent<scrapBox>();
                s.open = true; s.channelled = true; s.channelTime = 1;
                Set(s, "boxes", new[] { Go("box0", g.transform).transform, Go("box1", g.transform).transform, Go("box2", g.transform).transform });
                Set(s, "bottom", Go("bottom", g.transform).transform);
            };
            Action<GameObject, int, string> cabinet = (g, tool, name) =>
            {
                var t = g.AddComponent<toolCabinent>();
                t.toolCarried = tools[tool]; t.toolName = name; t.toolCount = 4;
                t.hammers = new GameObject[4];
                for (int i = 0; i < 4; i++) t.hammers[i] = Go("hammer" + i, g.transform);
            };
            parts[Catalog.ToolCabinet] = g => cabinet(g, PlayerPrefab.Hammer, "Hammer");
            parts[Catalog.ChargeLocker] = g => cabinet(g, PlayerPrefab.Charge, "Boarding Charge");
            parts[Catalog.PistolLocker] = g => cabinet(g, PlayerPrefab.Pistol, "Pistol");
            var mesh = Catalog.Cube();
            var mat = Mat("battlePart", Color.white);
            for (int i = 0; i < catalog.Length; i++)
            {
                var build = catalog[i];
                var extra = parts[i];
                var pf = Asset(() =>
                {
                    var g = new GameObject(build.name, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(NetworkIdentity), typeof(shipPart));
                    g.layer = PartLayer;
                    g.GetComponent<MeshFilter>().sharedMesh = mesh;
                    g.GetComponent<MeshRenderer>().sharedMaterials = new[] { mat };
                    var sp = g.GetComponent<shipPart>();
                    sp.props = new partProps { cubeName = build.name }; sp.buildGO = build;
                    extra?.Invoke(g);
                    if (g.GetComponent<Activatable>() != null) Tag(g, PlayerPrefab.ActivatableTag);
                    return g;
                });
                build.GetComponent<cubeProps>().battlePF = pf;
            }
        }
    }
}
