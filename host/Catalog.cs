// The part catalog (buildPrefabs.prefabs) and the default ship, as the game's assets would hold them.
// Meshes and materials are blank placeholders: the art is not here.
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.StandIn;
using Cat = BuildPart.PartCategories;
using PT = BuildPart.partTypes;

namespace Host
{
    public static class Catalog
    {
        public const int Hull = 0, Balloon = 2, Engine = 3, Propeller = 4, Rudder = 5, Ballast = 6, Respawn = 7, Cannon = 8, Gatling = 9, Turret = 10,
            Railgun = 11, Lens = 12, Missiles = 13, HarpoonGun = 14, Ram = 15, Helm = 16, Smoke = 17, Ladder = 18, DeployableLadder = 19,
            Door = 20, ScrapBox = 21, ToolCabinet = 22, ChargeLocker = 23, PistolLocker = 24;

        class Row
        {
            public string name; public float mass, hp, reduction; public PT[] types; public Cat[] cats;
            public BuildPart.DrawType draw; public int pressure, pressureDraw, thrust, firepower, ttType;
            public bool groupable, upright, balloon;
        }

        static Row R(string name, float mass, float hp, PT type, Cat cat, BuildPart.DrawType draw = BuildPart.DrawType.utility,
            int pressure = 0, int pressureDraw = 0, int thrust = 0, int firepower = 0, bool groupable = false, int ttType = 0, bool upright = false)
        {
            return new Row { name = name, mass = mass, hp = hp, types = new[] { type }, cats = new[] { cat }, draw = draw, pressure = pressure,
                pressureDraw = pressureDraw, thrust = thrust, firepower = firepower, groupable = groupable, ttType = ttType, upright = upright };
        }

        // ObjID order: a saved ship refers to parts by their index here.
        static readonly Row[] rows =
        {
            R("Hull Block", 10, 100, PT.structure, Cat.structure),
            new Row { name = "Armor Plate", mass = 20, hp = 250, reduction = 5, types = new[] { PT.armor }, cats = new[] { Cat.armor } },
            new Row { name = "Balloon", mass = 5, hp = 50, types = new[] { PT.lift }, cats = new[] { Cat.essential, Cat.lift }, thrust = 600, balloon = true, upright = true },
            R("Engine", 20, 150, PT.engine, Cat.engine, pressure: 100, ttType: 2),
            R("Propeller", 10, 60, PT.propulsion, Cat.propulsion, BuildPart.DrawType.movement, pressureDraw: 20, thrust: 40, ttType: 1),
            R("Rudder", 8, 60, PT.rudder, Cat.rudder, BuildPart.DrawType.movement, pressureDraw: 10, thrust: 20, ttType: 1),
            R("Ballast", 15, 80, PT.ballast, Cat.ballast, BuildPart.DrawType.movement, pressureDraw: 10, thrust: 30, ttType: 1),
            R("Respawn Chamber", 20, 200, PT.cargo, Cat.essential, pressureDraw: 5, ttType: 1),
            R("Fixed Cannon", 15, 100, PT.weapon, Cat.weapon, BuildPart.DrawType.weapon, pressureDraw: 15, firepower: 60, groupable: true, ttType: 3),
            R("Gatling", 12, 90, PT.weapon, Cat.weapon, BuildPart.DrawType.weapon, pressureDraw: 10, firepower: 40, groupable: true, ttType: 3),
            R("Turret", 25, 150, PT.weapon, Cat.turret, BuildPart.DrawType.weapon, pressureDraw: 20, firepower: 80, ttType: 1),
            R("Railgun", 30, 120, PT.weapon, Cat.weapon, BuildPart.DrawType.weapon, pressureDraw: 40, firepower: 150, groupable: true, ttType: 3),
            R("Railgun Lens", 10, 60, PT.weapon, Cat.weapon, firepower: 20),
            R("Missile Launcher", 20, 100, PT.weapon, Cat.weapon, BuildPart.DrawType.weapon, pressureDraw: 25, firepower: 100, groupable: true, ttType: 3),
            R("Harpoon", 15, 100, PT.weapon, Cat.weapon, BuildPart.DrawType.weapon, pressureDraw: 10, firepower: 20, groupable: true, ttType: 3),
            R("Ram", 30, 300, PT.weapon, Cat.weapon, firepower: 50),
            R("Helm", 10, 100, PT.control, Cat.control, upright: true),
            R("Smoke Screen", 10, 60, PT.cargo, Cat.utilities, pressureDraw: 10, ttType: 1),
            R("Ladder", 3, 40, PT.ladder, Cat.ladder),
            R("Deployable Ladder", 5, 40, PT.ladder, Cat.ladder),
            R("Door", 5, 60, PT.structure, Cat.structure),
            R("Scrap Box", 10, 80, PT.cargo, Cat.tools),
            R("Tool Cabinet", 10, 80, PT.cargo, Cat.tools),
            R("Charge Locker", 10, 80, PT.cargo, Cat.tools),
            R("Pistol Locker", 10, 80, PT.cargo, Cat.tools),
        };

        static GameObject[] parts;
        static TextAsset defaultShip;
        internal static void Clear() { parts = null; defaultShip = null; }

        /// <summary>A blank unit-cube mesh standing in for the part art.</summary>
        public static Mesh Cube()
        {
            var m = new Mesh { name = "cube" };
            var v = new List<Vector3>();
            for (int i = 0; i < 8; i++) v.Add(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
            m.vertices = v.ToArray();
            m.RecalculateBounds();
            return m;
        }

        public static GameObject[] Parts()
        {
            if (parts != null) return parts;
            var mesh = Cube();
            var mat = Build.Mat("part", Color.white);
            var sprite = Build.Blank();
            parts = new GameObject[rows.Length];
            for (int i = 0; i < rows.Length; i++)
            {
                Row r = rows[i];
                parts[i] = UnityEngine.StandIn.Engine.BuildAsset(() =>
                {
                    var g = new GameObject(r.name, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));
                    g.layer = 8;
                    g.GetComponent<MeshFilter>().sharedMesh = mesh;
                    g.GetComponent<MeshRenderer>().sharedMaterials = new[] { mat };
                    var trigger = Build.Go("ghost trigger", g.transform, typeof(BoxCollider));
                    trigger.layer = 2;
                    var tc = trigger.GetComponent<BoxCollider>();
                    tc.isTrigger = true; tc.size = Vector3.one * 0.9f;

                    var ps = g.AddComponent<PartStatistics>();
                    ps.statNames = new[] { "Mass", "Hit Points", "Pressure", "Pressure Draw", "Thrust", "Firepower" };
                    ps.statValues = new[] { r.mass.ToString(), r.hp.ToString(), r.pressure.ToString(), r.pressureDraw.ToString(), r.thrust.ToString(), r.firepower.ToString() };
                    var cp = g.AddComponent<cubeProps>();
                    cp.ps = ps; cp.cubeName = r.name; cp.maxHp = r.hp; cp.mass = r.mass; cp.damageReduction = r.reduction;
                    cp.firepower = r.firepower; cp.pressure = r.pressure; cp.pressureDraw = r.pressureDraw; cp.drawType = r.draw;
                    cp.partType = r.types; cp.sortCatagories = r.cats; cp.sortName = r.name; cp.isBalloon = r.balloon;
                    cp.handScale = 1; cp.type = r.types[0] == PT.structure ? 1 : (int)r.types[0]; cp.thrust = r.thrust; cp.ttType = r.ttType;
                    cp.brothers = new List<Vector3>(); cp.groupable = r.groupable; cp.invImg = sprite; cp.mustBeUpright = r.upright;
                    var hp = g.AddComponent<hitpoints>();
                    hp.cardinal = new List<Vector3> { Vector3.right, Vector3.left, Vector3.forward, Vector3.back, Vector3.down, Vector3.up };
                    hp.cardinalMask = new[] { 1, 1, 1, 1, 1, 1 };
                    return g;
                });
            }
            BattlePrefabs.Link(parts);
            return parts;
        }

        /// <summary>The default ship's parts (ObjID, hangar cell): a small valid airship.</summary>
        public static List<KeyValuePair<int, Vector3>> SkiffCells()
        {
            var cells = new List<KeyValuePair<int, Vector3>>();
            foreach (var p in new[] { new Vector3(23, 0, 23), new Vector3(24, 0, 23), new Vector3(25, 0, 23), new Vector3(23, 0, 24), new Vector3(24, 0, 24), new Vector3(25, 0, 24) })
                cells.Add(new KeyValuePair<int, Vector3>(Hull, p));
            cells.Add(new KeyValuePair<int, Vector3>(Helm, new Vector3(24, 1, 24)));
            cells.Add(new KeyValuePair<int, Vector3>(Respawn, new Vector3(23, 1, 23)));
            cells.Add(new KeyValuePair<int, Vector3>(Engine, new Vector3(25, 1, 23)));
            cells.Add(new KeyValuePair<int, Vector3>(Cannon, new Vector3(25, 1, 24)));
            cells.Add(new KeyValuePair<int, Vector3>(Ballast, new Vector3(23, 1, 24)));
            cells.Add(new KeyValuePair<int, Vector3>(Propeller, new Vector3(24, 0, 22)));
            cells.Add(new KeyValuePair<int, Vector3>(Rudder, new Vector3(24, 0, 25)));
            foreach (var p in new[] { new Vector3(23, 2, 23), new Vector3(25, 2, 23), new Vector3(23, 2, 24) })
                cells.Add(new KeyValuePair<int, Vector3>(Balloon, p));
            return cells;
        }

        /// <summary>A ship save (saveData2, unrotated parts, weapon group 0) of the given parts.</summary>
        public static saveData2 Save(List<KeyValuePair<int, Vector3>> cells)
        {
            int n = cells.Count;
            var s = new saveData2
            {
                objID = new int[n], rotx = new float[n], roty = new float[n], rotz = new float[n], rotw = new float[n],
                posx = new float[n], posy = new float[n], posz = new float[n], savedWeaponGroups = new int[n]
            };
            for (int i = 0; i < n; i++)
            {
                s.objID[i] = cells[i].Key; s.rotw[i] = 1;
                s.posx[i] = cells[i].Value.x; s.posy[i] = cells[i].Value.y; s.posz[i] = cells[i].Value.z;
            }
            return s;
        }

        /// <summary>A ship file in the game's own save format (saveData2 through the BinaryFormatter, as garage.hardSave writes it).</summary>
        public static TextAsset ShipFile(string name, saveData2 s)
        {
            var ms = new MemoryStream();
#pragma warning disable SYSLIB0011
            new BinaryFormatter().Serialize(ms, s);
#pragma warning restore SYSLIB0011
            return new TextAsset(name, ms.ToArray());
        }

        /// <summary>The default ship.</summary>
        public static TextAsset DefaultShip() { return defaultShip ?? (defaultShip = ShipFile("Skiff", Save(SkiffCells()))); }

        /// <summary>An AI design: the default ship with its rudder astern and a propeller on each side, so it turns on the spot as the autopilot does.</summary>
        public static TextAsset Cutter() { return ShipFile("Cutter", Save(CutterCells())); }
        static List<KeyValuePair<int, Vector3>> CutterCells()
        {
            var cells = SkiffCells().FindAll(c => c.Key != Propeller && c.Key != Rudder);
            cells.Add(new(Rudder, new Vector3(24, 0, 22))); cells.Add(new(Propeller, new Vector3(22, 0, 23)));
            cells.Add(new(Propeller, new Vector3(26, 0, 23))); cells.Add(new(Balloon, new Vector3(25, 2, 24)));
            return cells;
        }

        /// <summary>An AI design with a turret: the Cutter with one amidships, which its AI module aims and fires.</summary>
        public static TextAsset Gunboat()
        {
            var cells = CutterCells();
            cells.Add(new(Turret, new Vector3(24, 1, 23)));
            return ShipFile("Gunboat", Save(cells));
        }
    }
}
