// The battle scene (build index 3, "deathmatch"), laid out as the engine's scene file would: GMData with the maps of
// every mode DMTeamManager offers (flat terrain, spawn points, capture beacons, escort path, siege spawns), the
// battle HUD (UI_HUDManager and its bars, tool slots, blips, victory text), crosshair, navigation net, camera, sun.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.Build;
using GM = GameModesData.GameModes;

namespace Host
{
    public static class DeathmatchScene
    {
        public const float SpawnHeight = 60;

        /// <summary>Ship spawn point of a team's captain slot (4 per team: team 0 west, team 1 east, facing the centre).</summary>
        public static Vector3 SpawnPoint(int team, int place) { return new Vector3(team == 0 ? -200 : 200, SpawnHeight, -60 + 40 * place); }

        /// <summary>Flat ground, or with a round hill of that height (radius 120) at x 0, z 320, off the ships' way.</summary>
        static TerrainData Flat(float hill = 0)
        {
            // The 33 by 33 grid puts sample 16 at the middle of each axis. The h array below must
            // have the same size as heightmapResolution.
            var t = new TerrainData { heightmapResolution = 33 };
            // Values in the heightmap are fractions of the 600-unit height, which is why the hill
            // height is divided by 600.
            t.size = new Vector3(1024, 600, 1024);
            var h = new float[33, 33];
            // Samples are 1024/32 = 32 units apart, so (x-16)*32 and (z-26)*32 are world offsets
            // from sample (16, 26). With the terrain at -512, as Build places it, that sample
            // lands at x 0 and z 26*32-512 = 320. Height falls off as 1 - d²/120², clamped at 0,
            // so it is zero beyond 120 units. With hill 150, the centre is 0.25, i.e. 150 units.
            // One sample away it is about 0.929, or 139 units. With hill 0 every sample is 0.
            for (int z = 0; z < 33; z++)
                for (int x = 0; x < 33; x++) h[z, x] = hill / 600 * Mathf.Max(0, 1 - ((x - 16) * (x - 16) + (z - 26) * (z - 26)) * 32 * 32 / (120f * 120));
            // The array is indexed [z, x], the row-per-z layout SetHeights expects. It is written
            // from corner (0, 0) over the whole grid.
            t.SetHeights(0, 0, h);
            return t;
        }

        /// <summary>
        /// Each call makes a new TerrainData through Flat, so maps never share a heightmap. The
        /// optional callback sets the fields of the mode-specific subclass after the common ones
        /// are filled.
        /// </summary>
        static GameObject Map<T>(string name, Transform parent, Action<T> data = null, float hill = 0) where T : MapData
        {
            var g = Go(name, parent, typeof(T));
            var m = g.GetComponent<T>();
            // The start spawn (0, 5, 0) is the same point Build gives the spawn manager's
            // PlayerSpawn.
            m.heightmap = Flat(hill); m.startSpawn = new Vector3(0, 5, 0);
            // Plain MapData maps pass no callback, and the null-conditional call then does
            // nothing.
            data?.Invoke(m);
            return g;
        }

        /// <summary>
        /// This builds a prefab asset: a root named after the beacon with one child SpriteRenderer
        /// tinted c. Build uses it for the three capture beacon colours and the race checkpoint.
        /// </summary>
        static GameObject Beacon(string name, Color c)
        {
            return UnityEngine.StandIn.Engine.BuildAsset(() =>
            {
                var g = new GameObject(name);
                Go("sprite", g.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().color = c;
                return g;
            });
        }

        /// <summary>
        /// GMData is created last because it points at objects made earlier: the maps, the
        /// terrain's LayerCake, the spawn manager, the timer label and the scoreboard.
        /// </summary>
        public static void Build()
        {
            // the overview camera until a player looks through its own (the player's cam is the main camera)
            Go("Overview Camera", null, new Vector3(0, 80, -300), typeof(Camera)).GetComponent<Camera>().depth = -1;
            // Only a position and a tag are set on the sun; no light component is added here.
            Go("Sun", null, new Vector3(0, 500, 0)).tag = "sun";
            Go("EventSystem", null, typeof(EventSystem));
            // The same part catalogue, Catalog.Parts(), is given to the Parts object in the hangar
            // and lobby scenes.
            Go("Parts", null, typeof(buildPrefabs)).GetComponent<buildPrefabs>().prefabs = Catalog.Parts();

            // terrain and spawns
            var terrainGo = Go("Terrain", null, new Vector3(-512, 0, -512), typeof(Terrain), typeof(TerrainCollider), typeof(LayerCake));
            terrainGo.tag = "terrain";
            var terrain = terrainGo.GetComponent<Terrain>();
            // The scene terrain has no hill; only the Cauldron deathmatch map asks Flat for one.
            terrain.terrainData = Flat();
            // The collider gets the same TerrainData instance as the Terrain, so the collision
            // surface matches the drawn ground.
            terrainGo.GetComponent<TerrainCollider>().terrainData = terrain.terrainData;
            // The cliffs go under a "Cliffs" child of the terrain. The same LayerCake is handed to
            // GMData.lc later.
            terrainGo.GetComponent<LayerCake>().cliffContainer = Go("Cliffs", terrainGo.transform).transform;
            var spawns = Go("SpawnManager", null, typeof(spawnManager));
            spawns.tag = "spawnMan";
            var spm = spawns.GetComponent<spawnManager>();
            // There are eight points, four per team, in the same order as SpawnPoint.
            spm.spawnPoints = new GameObject[8];
            // i / 4 is the team and i % 4 is the place. For example i = 5 gives team 1, place 1,
            // so (200, 60, -60 + 40) = (200, 60, -20).
            for (int i = 0; i < 8; i++) spm.spawnPoints[i] = Go("Spawn" + i, spawns.transform, SpawnPoint(i / 4, i % 4));
            spm.playerSpawn = Go("PlayerSpawn", spawns.transform, new Vector3(0, 5, 0));

            // the maps of each mode, in GameModes order (DMTeamManager.gameModeMaps lists their names); the escort's path runs from
            // team 0's spawns to team 1's
            var mapsGo = Go("Maps", null);
            // Vector2 points shared by the Cauldron deathmatch map.
            var beacons = new[] { new Vector2(0, 0), new Vector2(0, 250), new Vector2(0, -250) };
            // The array is indexed by casting GameModes values, so the order of the assignments
            // below does not matter. Each mode assigned here must have an enum value below 5, or
            // the index throws.
            var maps = new MapCollection[5];
            maps[(int)GM.sand] = new MapCollection { maps = new[] { Map<MapData>("Sandbox", mapsGo.transform) } };
            // Deathmatch has two maps, in the same order as the lobby's Map dropdown options:
            // Cauldron, with a 150-unit hill and three beacons, and Ridgeline, flat with two
            // beacons.
            maps[(int)GM.dm] = new MapCollection { maps = new[] {
                Map<DMMapData>("Cauldron", mapsGo.transform, m => m.captureBeacons = beacons, 150),
                Map<DMMapData>("Ridgeline", mapsGo.transform, m => m.captureBeacons = new[] { new Vector2(-100, 0), new Vector2(100, 0) }) } };
            // This is a separate GameObject also named "Cauldron", with no beacons and no hill.
            maps[(int)GM.multiSand] = new MapCollection { maps = new[] { Map<MapData>("Cauldron", mapsGo.transform) } };
            maps[(int)GM.siege] = new MapCollection { maps = new[] { Map<SiegeMapData>("Siege 1", mapsGo.transform, m =>
            {
                // enemySpawns and enemyRotation are parallel arrays: two spawns at x 300, each
                // with rotation 270.
                m.enemySpawns = new[] { new Vector3(300, SpawnHeight, -100), new Vector3(300, SpawnHeight, 0) }; m.enemyRotation = new[] { 270f, 270f };
                // There is one ship per enemy spawn, matching the two entries above.
                m.enemyShips = new[] { Catalog.Cutter(), Catalog.Cutter() };
            }) } };
            // The five path points run along z -60 from x -200 to 200. Both ends are place-0 spawn
            // points: SpawnPoint(0, 0) is (-200, 60, -60) and SpawnPoint(1, 0) is (200, 60, -60).
            maps[(int)GM.escort] = new MapCollection { maps = new[] { Map<EscortMapData>("Cauldron", mapsGo.transform,
                m => m.path = new[] { new Vector2(-200, -60), new Vector2(-100, -60), new Vector2(0, -60), new Vector2(100, -60), new Vector2(200, -60) }) } };

            // navigation net for the AI ships: coarse, over the play area
            var nav = Go("NavNet", null, typeof(NavNetManager)).GetComponent<NavNetManager>();
            // The origin at -500 on x and z centres the 1000 by 1000 net on the world origin. The
            // net starts at SpawnHeight (60) and spans 100 units upward.
            nav.resolution = 100; nav.netSizeX = 1000; nav.netSizeY = 100; nav.netSizeZ = 1000; nav.navNetOrigin = new Vector3(-500, SpawnHeight, -500);
            nav.node = UnityEngine.StandIn.Engine.BuildAsset(() => new GameObject("navNode", typeof(NavNetNode)));
            // The path queue starts empty.
            nav.t = terrain; nav.pathQueue = new System.Collections.Generic.List<AutoPilot>();

            // HUD
            var canvas = Ui("Canvas", null, 0, 0, 1280, 720);
            // The canvas is 1280 by 720. HUD and Menus below are its two children, stored
            // separately in the HUD manager.
            canvas.AddComponent<Canvas>();
            var hudm = canvas.AddComponent<UI_HUDManager>();
            hudm.a = canvas.AddComponent<Animator>();
            // These are the two states given to the HUD manager's animator here, "idle" and
            // "youDied".
            hudm.a.AddState("idle", null, 1);
            hudm.a.AddState("youDied", "youDied", 2);
            var hud = Ui("HUD", canvas.transform);
            var menus = Ui("Menus", canvas.transform);
            hudm.HUDContainer = hud; hudm.MenuContainer = menus;

            Crosshair(hud.transform);

            // The HP and scrap bars share x -500 and sit 30 apart, at y -320 and -290.
            var hpGo = Ui("HP", hud.transform, -500, -320, 200, 20);
            var hp = hpGo.AddComponent<UI_playerHP>();
            hp.hpBar = Ui("Bar", hpGo.transform, 0, 0, 200, 20); hp.hpBar.AddComponent<Image>();
            hp.hpCounter = Label("Counter", hpGo.transform).gameObject;
            // damageOverlays and overlayThresholds are parallel by index: Hurt pairs with 50 and
            // Dying with 25.
            hp.damageOverlays = new[] { Ui("Hurt", hud.transform).AddComponent<Image>().gameObject, Ui("Dying", hud.transform).AddComponent<Image>().gameObject };
            hp.overlayThresholds = new[] { 50, 25 };
            var scrapGo = Ui("Scrap", hud.transform, -500, -290, 200, 20);
            var scrap = scrapGo.AddComponent<UI_playerScrap>();
            scrap.scrapBar = Ui("Bar", scrapGo.transform, 0, 0, 200, 20); scrap.scrapBar.AddComponent<Image>();
            scrap.scrapCounter = Label("Counter", scrapGo.transform).gameObject;
            hudm.hitpointsUI = hpGo; hudm.scrapUI = scrapGo;
            // The water overlay starts hidden.
            hudm.waterOverlay = Ui("Water", hud.transform); hudm.waterOverlay.SetActive(false);

            var toolsGo = Ui("Tools", hud.transform, 500, -300);
            var slots = new Image[3]; var icons = new Image[3];
            for (int i = 0; i < 3; i++)
            {
                // The slots are 60 apart horizontally. Each gets an Icon child at the same index
                // in icons, so slotImages and toolImages stay parallel.
                slots[i] = Ui("Slot" + i, toolsGo.transform, 60 * i).AddComponent<Image>();
                icons[i] = Ui("Icon", slots[i].transform).AddComponent<Image>();
            }
            Set(hudm, "slotImages", slots); Set(hudm, "toolImages", icons);
            // There is one blank icon per entry of PlayerPrefab.Tools(), so the icon count follows
            // the tool list.
            Set(hudm, "toolIcons", Array.ConvertAll(PlayerPrefab.Tools(), t => Blank()));
            Set(hudm, "equipedColor", Color.yellow); Set(hudm, "emptyColor", Color.gray);
            // A straight ramp from (0, 0) to (1, 1).
            Set(hudm, "blackoutCurve", AnimationCurve.Linear(0, 0, 1, 1));
            // The blackout image is parented to the canvas, not to the HUD container.
            hudm.blackoutImage = Ui("Blackout", canvas.transform).AddComponent<Image>();
            Set(hudm, "victoryText", Label("Victory", hud.transform));
            Set(hudm, "blueTeam", Color.blue); Set(hudm, "redTeam", Color.red);
            var blips = Ui("Blips", hud.transform, 0, 320);
            var shipBlips = new RawImage[8];
            // Eight blips, the same count as the spawn points, each 16 by 16.
            for (int i = 0; i < 8; i++) shipBlips[i] = Ui("Blip" + i, blips.transform, 0, 0, 16, 16).AddComponent<RawImage>();
            Set(hudm, "shipBlips", shipBlips);
            // Three rects, each a third of the width, starting at 0, 1/3 and 2/3.
            Set(hudm, "blipPositions", new[] { new Rect(0, 0, 1f / 3, 1), new Rect(1f / 3, 0, 1f / 3, 1), new Rect(2f / 3, 0, 1f / 3, 1) });
            // This label has no initial text. GMData receives it as gameTimeText.
            var timer = Label("Timer", hud.transform, "", 0, 340);

            // The listeners are persistent, so they are stored in the button's onClick the way an
            // event set in the inspector would be.
            UnityEditor.Events.UnityEventTools.AddPersistentListener(Button("Suicide", menus.transform, "Suicide").onClick, hudm.SuicideButton);
            UnityEditor.Events.UnityEventTools.AddPersistentListener(Button("ReturnToHangar", menus.transform, "Return to hangar").onClick, hudm.ReturnToHangarButton);
            var board = Ui("Scoreboard", menus.transform);
            // The scoreboard row prefab: a 400 by 20 background Image plus four labels for name,
            // damage, repair and kills.
            var row = UnityEngine.StandIn.Engine.BuildAsset(() =>
            {
                var g = Ui("ScoreboardPlayer", null, 0, 0, 400, 20);
                var s = g.AddComponent<ScoreboardPlayer>();
                s.bg = g.AddComponent<Image>();
                s.name = Label("Name", g.transform); s.shipDamage = Label("Damage", g.transform);
                s.shipRepair = Label("Repair", g.transform); s.kills = Label("Kills", g.transform);
                return g;
            });

            // the match rules
            var gmd = Go("GMData", null, typeof(GMData)).GetComponent<GMData>();
            gmd.maps = maps; gmd.lc = terrainGo.GetComponent<LayerCake>(); gmd.gameTimeText = timer;
            gmd.ScoreboardContainer = board.transform; gmd.ScoreboardPlayerPrefab = row;
            // The battle scene's GMData lists a single AI design, a Cutter.
            gmd.blueTeamColor = Color.blue; gmd.redTeamColor = Color.red; gmd.aiShips = new[] { Catalog.Cutter() };
            // The ship list starts empty.
            gmd.allAirships = new System.Collections.Generic.List<GameObject>();
            Set(gmd, "spm", spm); Set(gmd, "terrain", terrain);
            // Three beacon prefabs differ only in tint: white, blue and red. The checkpoint is
            // green.
            Set(gmd, "captureBeaconPrefab", Beacon("CaptureBeacon", Color.white));
            Set(gmd, "blueCaptureBeaconPrefab", Beacon("BlueBeacon", Color.blue));
            Set(gmd, "redCaptureBeaconPrefab", Beacon("RedBeacon", Color.red));
            Set(gmd, "raceCheckpointPrefab", Beacon("Checkpoint", Color.green));
        }
    }
}
