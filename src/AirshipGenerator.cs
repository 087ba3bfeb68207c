/*
 * Builds networked ships on the server, either from a template prefab or from a saved part list,
 * and moves saves between the garage's 49×49×49 cube grid, a preview object and serialized bytes.
 * Each build starts with createNode or createNodeDM, which spawns a kinematic hull tagged
 * "newNode" with its rigidbody values and a parts array sized to the part count. Each part is then
 * spawned, parented and passed to registerPart, which fills its slot by partNum and finalizes the
 * ship when the last index arrives. Only after all parts are added does the caller retag the hull,
 * enable physics and tell clients. Layout and validation index the shared buildPrefabs.bpf.prefabs
 * catalog by the save's objID values.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

/// <summary>
/// Stateless helpers; all shared state lives in the static garage.cubes grid, the part catalogs,
/// DMTeamManager.DMTM and commands.cmds.
/// </summary>
public static class AirshipGenerator
{
    /// <summary>
    /// Clones a template ship as an AI ship, copying its rigidbody values, autopilot gains and
    /// every part's local pose, neighbours, part number and group number.
    /// </summary>
    public static void GenerateShipFromPrefab(GameObject prefab, Vector3 pos, int team = -1)
    {
        GameObject c = null;
        // The first non-null connection's player object becomes the RPC sender; with no
        // connections c stays null and every client sync below is skipped.
        foreach (NetworkConnection nc in NetworkServer.connections)
        {
            if (nc != null)
            {
                c = nc.playerControllers[0].gameObject;
                break;
            }
        }
        // Faces the ship horizontally toward the vertical axis through the origin: pos (10, 5, 0)
        // gives a look vector of (-10, 0, 0), so the bow points along -X.
        Quaternion shipRotation = Quaternion.LookRotation(-new Vector3(pos.x, 0, pos.z));
        GameObject newShip =
            createNode(c, pos, shipRotation, prefab.GetComponent<Rigidbody>().mass, prefab.GetComponent<Rigidbody>().centerOfMass, prefab.GetComponent<shipProps>().moi, prefab.GetComponent<shipProps>().parts.Length, true);
        shipManager sm = newShip.GetComponent<shipManager>();
        // AI ships are driven by the server, so no client holds authority over them.
        newShip.GetComponent<NetworkIdentity>().localPlayerAuthority = false;
        newShip.GetComponent<shipManager>().isAI = true;
        // The autopilot is a child of the hull at its local origin, and its gains come from the
        // template's own brain.
        GameObject go = MonoBehaviour.Instantiate(sm.autoCaptainModule, sm.transform);
        sm.aiBrain = go.GetComponent<AutoPilot>();
        sm.aiBrain.CopyGains(prefab.GetComponent<shipManager>().aiBrain);
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        newShip.GetComponent<shipManager>().team = team;
        // registerPart finalizes when it sees partNum equal to the last index, so the template's
        // part numbers are expected to run 0..Length-1 with the last one added last.
        foreach (shipPart sp in prefab.GetComponent<shipProps>().parts)
        {
            addPartToNode(newShip, sp.buildGO.GetComponent<cubeProps>().battlePF, sp.transform.localPosition,
                sp.transform.localRotation, sp.props.neighbors.ToArray(), sp.partNum, sp.groupNum, c);
        }
        // createNode left the hull tagged "newNode" and kinematic; both are cleared only once
        // every part is attached, so physics never acts on a half-built ship.
        newShip.tag = "Default";
        newShip.GetComponent<Rigidbody>().isKinematic = false;
        if (c != null)
        {
            c.GetComponent<playercontrol>().RpcResetKinematic(newShip);
            c.GetComponent<playercontrol>().RpcSetShipTeam(newShip, team);
        }

    }
    /// <summary>
    /// Spawns one part on the server, attaches it to the hull and registers it. When a sender is
    /// given, each local step is mirrored to clients by an RPC in the same order: parent, then
    /// local pose, then part properties.
    /// </summary>
    public static void addPartToNode(GameObject newShip, GameObject prefab, Vector3 pos,
                Quaternion rot, int[] neighbors, int partNum, int groupNum, GameObject sender)
    {
        GameObject g = MonoBehaviour.Instantiate(prefab);
        NetworkServer.Spawn(g);
        // The parent is set after NetworkServer.Spawn, so clients learn it through RpcSyncParent
        // rather than from the spawn itself.
        g.transform.parent = newShip.transform;
        if (sender != null)
        {
            sender.GetComponent<playercontrol>().RpcSyncParent(g, g.transform.parent.gameObject);
        }
        // The pose is local to the hull, so the saved or template offsets are kept whatever the
        // hull's world pose is.
        g.transform.localRotation = rot;
        g.transform.localPosition = pos;
        if (sender != null)
        {
            sender.GetComponent<playercontrol>().RpcSyncSubTransform(g, rot, pos);
        }
        // Must run after parenting, because registerPart finds the ship through the part's parent
        // and root.
        registerPart(g, neighbors, partNum, groupNum);
        if (sender != null)
        {
            sender.GetComponent<playercontrol>().RpcSyncProps(g, neighbors, partNum, groupNum);
        }
    }
    /// <summary>
    /// Same as addPartToNode, except that nothing is synced step by step. One RpcSyncPartFromSave
    /// through commands.cmds, carrying hull, part and part number, follows registration.
    /// </summary>
    public static void addPartToNodeDM(GameObject newShip, GameObject prefab, Vector3 pos,
        Quaternion rot, int[] neighbors, int partNum, int groupNum)
    {
        GameObject g = MonoBehaviour.Instantiate(prefab);
        NetworkServer.Spawn(g);
        g.transform.parent = newShip.transform;
        g.transform.localRotation = rot;
        g.transform.localPosition = pos;
        registerPart(g, neighbors, partNum, groupNum);
        commands.cmds.RpcSyncPartFromSave(newShip, g, partNum);
    }
    /// <summary>
    /// Registers a part already placed under its ship and initializes it; the last part finishes the ship
    /// (used by both part builders on the server and by the clients' replay).
    /// </summary>
    public static void registerPart(GameObject g, int[] neighbors, int partNum, int groupNum)
    {
        // Grows the ship's extents to cover this part's local position.
        g.transform.parent.gameObject.GetComponent<shipProps>().checkExtents(g.transform.localPosition);
        // partNum must lie in 0..parts.Length-1, the size createNode gave the array; anything else
        // throws IndexOutOfRangeException.
        g.transform.parent.gameObject.GetComponent<shipProps>().parts[partNum] = g.GetComponent<shipPart>();
        g.GetComponent<shipPart>().partNum = partNum;
        g.GetComponent<shipPart>().groupNum = groupNum;
        g.GetComponent<shipPart>().syncProps();
        // Neighbours are assigned after syncProps and before initialize, so initialize sees the
        // supplied list.
        g.GetComponent<shipPart>().props.neighbors = neighbors;
        g.GetComponent<shipPart>().initialize();
        g.transform.parent.gameObject.GetComponent<shipProps>().partsAdded++;
        // Completion depends on the index, not on partsAdded: with 30 parts, registering partNum
        // 29 runs finalize and builds the collision matrix, whichever order the parts came in.
        if (partNum == g.transform.root.gameObject.GetComponent<shipProps>().parts.Length - 1)
        {
            g.transform.root.gameObject.GetComponent<shipManager>().finalize();
            g.transform.root.gameObject.GetComponent<shipProps>().calculateCollisionMatrix();
        }
    }
    /// <summary>
    /// Spawns an empty hull and sets its pose and rigidbody, with the centre of mass in hull-local
    /// space. When a sender is given, transform and rigidbody values go to clients, with partCount
    /// sent alongside.
    /// </summary>
    public static GameObject createNode(GameObject sender, Vector3 pos, Quaternion rot, 
        float mass, Vector3 com, Vector3 moi, int partCount, bool fromServer = false)
    {
        // spawnPrefabs[0] must be the hull prefab; the code below needs a Rigidbody, shipProps and
        // NetworkIdentity on it.
        GameObject newShip = Object.Instantiate(NetworkManager.singleton.spawnPrefabs[0], pos, rot);
        if (newShip == null) { Debug.Log("failed"); }
        NetworkServer.Spawn(newShip);
        if (sender != null)
        {
            sender.GetComponent<playercontrol>().RpcSyncTransform(newShip, rot, pos);
        }
        Rigidbody rb = newShip.GetComponent<Rigidbody>();
        rb.mass = mass;
        rb.centerOfMass = com;
        rb.inertiaTensor = moi;
        if (sender != null)
        {
            sender.GetComponent<playercontrol>().RpcSyncRB(newShip, mass, com, moi, partCount);
        }
        // The array length fixes how many parts registerPart expects and which part number
        // triggers finalize.
        newShip.GetComponent<shipProps>().parts = new shipPart[partCount];
        newShip.tag = "newNode";
        // The hull stays kinematic until the caller has added every part and switches physics on.
        newShip.GetComponent<Rigidbody>().isKinematic = true;
        if (newShip == null)
        {
            Debug.Log(newShip.tag);
        }
        // fromServer strips client authority; FileToShip passes its ai flag here, so only AI ships
        // are affected.
        if (fromServer) {
            newShip.GetComponent<NetworkIdentity>().localPlayerAuthority = false;
        }
        return newShip;
    }
    /// <summary>
    /// Hull creation for saved captain ships. The pose is synced once through commands.cmds
    /// together with savePosition, which AsyncFileToShip fills with the captain slot index.
    /// </summary>
    public static GameObject createNodeDM(Vector3 pos, Quaternion rot,
    float mass, Vector3 com, Vector3 moi, int partCount, int savePosition, bool fromServer = false)
    {
        GameObject newShip = Object.Instantiate(NetworkManager.singleton.spawnPrefabs[0], pos, rot);
        if (newShip == null) { Debug.Log("failed"); }
        NetworkServer.Spawn(newShip);
        commands.cmds.RpcSyncShipTransform(newShip, rot, pos, savePosition);
        Rigidbody rb = newShip.GetComponent<Rigidbody>();
        rb.mass = mass;
        rb.centerOfMass = com;
        rb.inertiaTensor = moi;
        newShip.GetComponent<shipProps>().parts = new shipPart[partCount];
        newShip.tag = "newNode";
        newShip.GetComponent<Rigidbody>().isKinematic = true;
        if (newShip == null)
        {
            Debug.Log(newShip.tag);
        }
        if (fromServer)
        {
            newShip.GetComponent<NetworkIdentity>().localPlayerAuthority = false;
        }
        return newShip;
    }

    /// <summary>
    /// Captures the garage into a save by scanning the whole grid in x, then y, then z order. The
    /// save's part indices follow that order.
    /// </summary>
    public static saveData2 GarageToFile()
    {
        saveData2 saveThing = new saveData2();
        List<GameObject> allGameObjects = new List<GameObject>();
        for (int i = 0; i < 49; i++)
        {
            for (int j = 0; j < 49; j++)
            {
                for (int k = 0; k < 49; k++)
                {
                    if (garage.cubes[i, j, k] != null)
                    {
                        // A cube is kept only in the cell that matches its own rounded position. A
                        // cube at (10, 3, 7) that also fills cell [11, 3, 7] is saved once, from
                        // [10, 3, 7].
                        if (Mathf.RoundToInt(garage.cubes[i, j, k].transform.position.x) == i)
                        {
                            if (Mathf.RoundToInt(garage.cubes[i, j, k].transform.position.y) == j)
                            {
                                if (Mathf.RoundToInt(garage.cubes[i, j, k].transform.position.z) == k)
                                {
                                    allGameObjects.Add(garage.cubes[i, j, k]);
                                }
                            }
                        }
                    }
                }
            }
        }
        int count = allGameObjects.Count();
        saveThing.objID = new int[count];
        saveThing.rotx = new float[count];
        saveThing.roty = new float[count];
        saveThing.rotz = new float[count];
        saveThing.rotw = new float[count];
        saveThing.posx = new float[count];
        saveThing.posy = new float[count];
        saveThing.posz = new float[count];
        saveThing.savedWeaponGroups = new int[count];
        // The save is a set of parallel arrays, where index i in every array describes the same
        // part; rotations are stored as raw quaternion components.
        for (int i = 0; i < count; i++)
        {
            GameObject g = allGameObjects[i];
            saveThing.objID[i] = g.GetComponent<hitpoints>().ObjID;
            saveThing.posx[i] = g.transform.position.x;
            saveThing.posy[i] = g.transform.position.y;
            saveThing.posz[i] = g.transform.position.z;
            saveThing.rotx[i] = g.transform.rotation.x;
            saveThing.roty[i] = g.transform.rotation.y;
            saveThing.rotz[i] = g.transform.rotation.z;
            saveThing.rotw[i] = g.transform.rotation.w;
            saveThing.savedWeaponGroups[i] = g.GetComponent<cubeProps>().groupNum;
            g = null;
            
        }
        return saveThing;
    }
    /// <summary>
    /// Builds an unnetworked preview of a save. The parts are parented under a new anchor placed at
    /// their combined centre of mass, so turning the anchor spins the ship about that point.
    /// </summary>
    public static GameObject SaveToDisplay(saveData2 s, localPlayer lp)
    {
        GameObject anchor = new GameObject();
        Transform rotAnchor = anchor.transform;
        Vector3 centerOfMass = Vector3.zero;
        float mass = 0f;
        // A null save, or one with no part IDs, yields an empty anchor at the origin.
        if (s == null || s.objID == null) { return anchor; }
        int len = s.objID.Length;

        cubeProps cp;
        GameObject go;
        List<Transform> tlist = new List<Transform>();
        for (int i = 0; i < len; i++)
        {
            // With no local player (none came from the hangar) the scene's part catalog is used.
            go = MonoBehaviour.Instantiate((lp != null ? lp.buildParts : buildPrefabs.bpf.prefabs)[s.objID[i]]);
            cp = go.GetComponent<cubeProps>();
            go.transform.position = new Vector3(s.posx[i], s.posy[i], s.posz[i]);
            go.transform.rotation = new Quaternion(s.rotx[i], s.roty[i], s.rotz[i], s.rotw[i]);
            tlist.Add(go.transform);
            mass += cp.mass;
            // Running weighted mean: com += (p - com) * m / M. Two parts of mass 2 at x = 0 and x
            // = 4 give 0, then 0 + (4 - 0) * 2 / 4 = 2.
            centerOfMass +=
                    (go.transform.position + go.transform.rotation * cp.COMOffset - centerOfMass) * cp.mass / mass;
        }
        // The anchor is moved before parenting, and SetParent keeps world poses, so the parts stay
        // in place and only their local offsets become relative to the centre of mass.
        rotAnchor.position = centerOfMass;
        foreach (Transform t in tlist)
        {
            t.SetParent(rotAnchor, true);
        }
        return anchor;
    }
    /// <summary>
    /// Inverse of GarageToFile: each saved part is instantiated from focus's catalog and restored
    /// with its ID, pose and weapon group, then recorded in garage.cubes, the analytics and focus's
    /// orphan tracking.
    /// </summary>
    public static void FileToHangar(saveData2 save2, garage g)
    {
        for (int i = 0; i < save2.objID.Length; i++)
        {
            GameObject cube = MonoBehaviour.Instantiate(g.primaryScript.GetComponent<focus>().obj[save2.objID[i]]);
            cube.GetComponent<hitpoints>().ObjID = save2.objID[i];
            cube.transform.position = new Vector3(save2.posx[i], save2.posy[i], save2.posz[i]);
            cube.transform.rotation = new Quaternion(save2.rotx[i], save2.roty[i], save2.rotz[i], save2.rotw[i]);
            // Weapon groups are applied only when the save carries that array.
            if (save2.savedWeaponGroups != null)
            {
                g.primaryScript.GetComponent<focus>().setWeaponGroup(cube, save2.savedWeaponGroups[i]);
            }
            // Only the part's own rounded cell is filled; a coordinate that rounds outside 0..48
            // throws IndexOutOfRangeException.
            garage.cubes[Mathf.RoundToInt(save2.posx[i]), Mathf.RoundToInt(save2.posy[i]), Mathf.RoundToInt(save2.posz[i])] = cube;
            g.updateAnalytics(1, cube.GetComponent<cubeProps>());
            g.primaryScript.GetComponent<focus>().updateOrphansAdd(cube);
            cube = null;
        }
    }
    /// <summary>
    /// Coroutine that tests each garage part with the ghost cube for collisions and uprightness
    /// before a battle. It enters the battle scene if all parts pass; otherwise it reports failure
    /// and flags the failed parts for deletion.
    /// </summary>
    public static IEnumerator AyncLoad(garage g, migrateToBattle mgb, string scene)
    {
        float preT = Time.fixedDeltaTime;
        float preMax = Time.maximumDeltaTime;
        // Unless Left Shift is held, the physics step drops to 0.001 s and up to 10 s of catch-up
        // is allowed per frame, so each WaitForFixedUpdate below costs far less real time. Both
        // values are restored at the end.
        if (!Input.GetKey(KeyCode.LeftShift)) {
            Time.fixedDeltaTime = 0.001f;
            Time.maximumDeltaTime = 10f;
        }
        
        bool verified = true;
        focus f = g.primaryScript.GetComponent<focus>();
        // Switches focus to verification mode and lets this routine control the ghost cube. Mirror
        // mode is turned off for the pass and its previous value is kept in mir.
        f.mm = focus.MenuMode.verif;
        bool mir = f.mirrorMode;
        f.mirrorMode = false;
        ghostcube gc = f.ghostCube.GetComponent<ghostcube>();
        gc.controlled = true;
        focus.isGhostcubeColliding = false;
        List<cubeProps> partsToDelete = new List<cubeProps>();
        g.verificationMeter.SetActive(true);
        g.verifProg.sizeDelta = new Vector2(g.verifProg.sizeDelta.x, 0);
        // Gives the meter and ghost cube two rendered frames and two physics steps before the
        // first test.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();
        int length = g.partsThatExist.Count;
        float i = 0;
        if (focus.menuTog)
        {
            f.togMenus(true);
        }
        // Per part: the ghost cube is rebuilt as that part type, one physics step runs, the cube
        // is placed on the part, the flag is cleared, and a second step lets collisions set
        // isGhostcubeColliding again.
        foreach (cubeProps part in g.partsThatExist)
        {
            hitpoints hp = part.GetComponent<hitpoints>();
            f.pInd = hp.ObjID;
            f.RebuildGhostCube();
            yield return new WaitForFixedUpdate();
            f.ghostCube.transform.position = part.transform.position;
            f.ghostCube.transform.rotation = part.transform.rotation;
            focus.isGhostcubeColliding = false;
            yield return new WaitForFixedUpdate();
            i++;
            // The meter height grows linearly to 411.75 at the last part; 10 of 40 parts gives
            // 0.25 * 411.75 ≈ 102.94.
            g.verifProg.sizeDelta = new Vector2(g.verifProg.sizeDelta.x, (i/length)*411.75f);
            // Upright means the part's up axis is within acos(0.9) ≈ 25.8° of world up; parts
            // without mustBeUpright always pass this test.
            bool upright = Vector3.Dot(Vector3.up, part.transform.up) > 0.9f | !part.mustBeUpright;
            if (focus.isGhostcubeColliding | !upright)
            {
                partsToDelete.Add(part);
                f.setMats(part.gameObject, f.invalidMaterial);
                verified = false;
            }
            // Every tested part is set active afterwards, whether it passed or not.
            part.gameObject.SetActive(true);
            focus.isGhostcubeColliding = false;
        }
        // Failed parts are only flagged here, after the pass; whatever reads markForDelete does
        // the removal.
        foreach (cubeProps cp in partsToDelete)
        {
            cp.markForDelete = true;
        }
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        f.mm = focus.MenuMode.hud;
        f.mirrorMode = mir;
        gc.controlled = false;
        g.verificationMeter.SetActive(false);
        // Passing unlocks and shows the cursor before the scene change. The time settings are
        // restored after either outcome.
        if (verified)
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            mgb.EnterBattle(scene);
        } else
        {
            mgb.VerificationFailed();
        }
        Time.fixedDeltaTime = preT;
        Time.maximumDeltaTime = preMax;
    }

    /// <summary>
    /// The save's parts recentred on their centre of mass, with their battle prefabs and neighbours, and the
    /// ship's mass and moment of inertia (used by AsyncFileToShip on the server and by the clients' replay).
    /// </summary>
    public static shipProps.BuildInstructions SaveLayout(saveData2 save, out float mass, out Vector3 moi)
    {
        // Inertia starts at (1, 1, 1), not zero, before part contributions are added.
        mass = 0;
        Vector3 centerOfMass = Vector3.zero;
        moi = Vector3.one;
        int Length = save.objID.Length;
        cubeProps cp;
        Vector3[] partPositions = new Vector3[Length];
        Quaternion[] partRotations = new Quaternion[Length];
        shipPart[] parts = new shipPart[Length];
        Transform[] allTrans = new Transform[Length];
        // Scratch occupancy grid of part indices, where -1 means empty. Positions must round into
        // 0..48, which IsBuildableSave checks before AsyncFileToShip calls this.
        int[,,] hangar = new int[49, 49, 49];     
        List<int>[] neighbors = new List<int>[Length];
        // initialize hangar
        for (int i = 0; i < 49; i++)
        {
            for (int j = 0; j < 49; j++)
            {
                for (int k = 0; k < 49; k++)
                {
                    hangar[i, j, k] = -1;
                }
            }
        }
        for (int i = 0; i < Length; i++)
        {
            cp = buildPrefabs.bpf.prefabs[save.objID[i]].GetComponent<cubeProps>();
            // Temporary transforms supply rotated directions for brother cells and the neighbour
            // search, and are destroyed before returning.
            allTrans[i] = new GameObject().transform;
            allTrans[i].position = new Vector3(save.posx[i], save.posy[i], save.posz[i]);
            allTrans[i].rotation = new Quaternion(save.rotx[i], save.roty[i], save.rotz[i], save.rotw[i]);

            mass += cp.mass;
            partPositions[i] = new Vector3(save.posx[i], save.posy[i], save.posz[i]);
            partRotations[i] = new Quaternion(save.rotx[i], save.roty[i], save.rotz[i], save.rotw[i]);
            centerOfMass += (partPositions[i] + partRotations[i] * cp.COMOffset - centerOfMass) * cp.mass / mass;
            // A part claims its own cell and each rotated brother cell, so a multi-cell part is
            // found from any cell it fills.
            hangar[Mathf.RoundToInt(save.posx[i]), Mathf.RoundToInt(save.posy[i]), Mathf.RoundToInt(save.posz[i])] = i;
            // mark brothers in hangar
            foreach (Vector3 v in cp.brothers)
            {
                Vector3 brotherpos = allTrans[i].TransformDirection(v) + partPositions[i];
                hangar[Mathf.RoundToInt(brotherpos.x), Mathf.RoundToInt(brotherpos.y), Mathf.RoundToInt(brotherpos.z)] = i;
            }
            
        }
        for (int i = 0; i < Length; i++)
        {
            // Recentres the layout so the centre of mass is the hull origin; the hull is therefore
            // created with a zero centre of mass.
            partPositions[i] -= centerOfMass;
        }
        centerOfMass = Vector3.zero;
        for (int i = 0; i < Length; i++)
        {
            cp = buildPrefabs.bpf.prefabs[save.objID[i]].GetComponent<cubeProps>();
            Vector3 rotCOM = partPositions[i] + partRotations[i] * cp.COMOffset;
            // Each part counts as a point mass adding m times the square of its COM coordinate on
            // the same axis: mass 10 at (3, 0, 0) adds (90, 0, 0).
            moi = moi + new Vector3((rotCOM.x * rotCOM.x), (rotCOM.y * rotCOM.y), (rotCOM.z * rotCOM.z)) * cp.mass;
            // Stores the battle prefab's shipPart, whose buildGO leads back to the build prefab
            // that findSaveNeighbors reads.
            parts[i] = cp.battlePF.GetComponent<shipPart>();
        }
        // Each axis is raised to at least 200; the (91, 1, 1) from the example above becomes (200,
        // 200, 200).
        float minInertia = 200;
        moi.x = Mathf.Clamp(moi.x, minInertia, float.PositiveInfinity);
        moi.y = Mathf.Clamp(moi.y, minInertia, float.PositiveInfinity);
        moi.z = Mathf.Clamp(moi.z, minInertia, float.PositiveInfinity);
        for (int i = 0; i < Length; i++)
        {
            cp = buildPrefabs.bpf.prefabs[save.objID[i]].GetComponent<cubeProps>();
            // Runs only after every part has marked the grid, so parts later in the save can still
            // be found as neighbours.
            neighbors[i] = findSaveNeighbors(parts, hangar, i, allTrans);
        }
        for (int i = 0; i < Length; i++)
        {
            Object.Destroy(allTrans[i].gameObject);
        }
        shipProps.BuildInstructions layout = new shipProps.BuildInstructions();
        layout.partPositions = partPositions;
        layout.partRotations = partRotations;
        layout.parts = parts;
        layout.neighbors = neighbors;
        // The save's own group array is referenced, not copied.
        layout.groups = save.savedWeaponGroups;
        return layout;
    }
    /// <summary>
    /// Coroutine that builds captain slot p's saved ship over several frames and publishes the
    /// result in DMTeamManager.DMTM.workingShip. An invalid save ends the coroutine with no ship
    /// and no error.
    /// </summary>
    public static IEnumerator AsyncFileToShip(int p, Vector3 pos, int team = -1, bool ai = false)
    {
        saveData2 save = DMTeamManager.DMTM.captainShips[p];
        if (!IsBuildableSave(save))
        {
            yield break;
        }
        Quaternion shipRotation = Quaternion.LookRotation(-new Vector3(pos.x, 0, pos.z));
        float mass;
        Vector3 moi;
        shipProps.BuildInstructions layout = SaveLayout(save, out mass, out moi);
        int Length = save.objID.Length;
        // The centre of mass is passed as zero because SaveLayout has already recentred the parts
        // on it; ai also strips client authority here.
        GameObject newShip = createNodeDM(pos, shipRotation, mass, Vector3.zero, moi, Length, p, ai);
        shipManager sm = newShip.GetComponent<shipManager>();

        yield return new WaitForSeconds(0.1f);
        newShip.GetComponent<shipManager>().team = team;
        if (ai)
        {
            newShip.GetComponent<shipManager>().isAI = true;
        }
        int count = 0;
        for (int i = 0; i < Length; i++)
        {
            shipPart sp = layout.parts[i];
            addPartToNodeDM(newShip, sp.buildGO.GetComponent<cubeProps>().battlePF, layout.partPositions[i],
                layout.partRotations[i], layout.neighbors[i].ToArray(), i, save.savedWeaponGroups[i]);
            // The check comes before the increment, so pauses follow parts 0, 10, 20, and so on;
            // 25 parts give three 0.1 s pauses.
            if (count % 10 == 0)
            {
                yield return new WaitForSeconds(0.1f);
            }
            count++;
        }
        newShip.tag = "Default";
        newShip.GetComponent<Rigidbody>().isKinematic = false;
        commands.cmds.RpcResetKinematic(newShip);
        commands.cmds.RpcFirstSetShipTeam(newShip, team);
        // AI ships get an autopilot child with the prefab's default gains, since nothing is copied
        // here; player ships get client authority.
        if (ai)
        {
            newShip.GetComponent<NetworkIdentity>().localPlayerAuthority = false;
            GameObject go = MonoBehaviour.Instantiate(sm.autoCaptainModule, sm.transform);
            sm.aiBrain = go.GetComponent<AutoPilot>();
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
        } else
        {
            newShip.GetComponent<NetworkIdentity>().localPlayerAuthority = true;
        }
        DMTeamManager.DMTM.workingShip = newShip;
        yield break;

    }
    /// <summary>
    /// Synchronous build of a saved ship that repeats SaveLayout's layout computation inline and
    /// syncs each step through the anchor's RPCs. An invalid save throws ArgumentException instead
    /// of building nothing.
    /// </summary>
    public static GameObject FileToShip(saveData2 save, Vector3 pos, int team = -1, bool ai = false, GameObject anchor = null)
    {
        if (!IsBuildableSave(save))
        {
            throw new System.ArgumentException("Save data does not describe a buildable ship.", "save");
        }
        // Without a given anchor, the first connected player object is used as RPC sender; with
        // none, the ship is built unsynced.
        if (anchor == null)
        {
            foreach (NetworkConnection nc in NetworkServer.connections)
            {
                if (nc != null)
                {
                    anchor = nc.playerControllers[0].gameObject;
                    break;
                }
            }
        }
        Quaternion shipRotation = Quaternion.LookRotation(-new Vector3(pos.x, 0, pos.z));
        // Create own anchor, calc COM and MoI, then run node initialization code
        float mass = 0;
        Vector3 centerOfMass = Vector3.zero;
        Vector3 moi = Vector3.one;
        int Length = save.objID.Length;
        cubeProps cp;
        Vector3[] partPositions = new Vector3[Length];
        Quaternion[] partRotations = new Quaternion[Length];
        shipPart[] parts = new shipPart[Length];
        Transform[] allTrans = new Transform[Length];
        int[,,] hangar = new int[49, 49, 49];
        List<int>[] neighbors = new List<int>[Length];
        // initialize hangar
        for (int i = 0; i < 49; i++)
        {
            for (int j = 0; j < 49; j++)
            {
                for (int k = 0; k < 49; k++)
                {
                    hangar[i, j, k] = -1;
                }
            }
        }
        for (int i = 0; i < Length; i++)
        {
            cp = buildPrefabs.bpf.prefabs[save.objID[i]].GetComponent<cubeProps>();
            allTrans[i] = new GameObject().transform;
            allTrans[i].position = new Vector3(save.posx[i], save.posy[i], save.posz[i]);
            allTrans[i].rotation = new Quaternion(save.rotx[i], save.roty[i], save.rotz[i], save.rotw[i]);

            mass += cp.mass;
            partPositions[i] = new Vector3(save.posx[i], save.posy[i], save.posz[i]);
            partRotations[i] = new Quaternion(save.rotx[i], save.roty[i], save.rotz[i], save.rotw[i]);
            centerOfMass += (partPositions[i] + partRotations[i] * cp.COMOffset - centerOfMass) * cp.mass / mass;
            hangar[Mathf.RoundToInt(save.posx[i]), Mathf.RoundToInt(save.posy[i]), Mathf.RoundToInt(save.posz[i])] = i;
            // mark brothers in hangar
            foreach (Vector3 v in cp.brothers)
            {
                Vector3 brotherpos = allTrans[i].TransformDirection(v) + partPositions[i];
                hangar[Mathf.RoundToInt(brotherpos.x), Mathf.RoundToInt(brotherpos.y), Mathf.RoundToInt(brotherpos.z)] = i;
            }

        }
        for (int i = 0; i < Length; i++)
        {
            partPositions[i] -= centerOfMass;
        }
        centerOfMass = Vector3.zero;
        for (int i = 0; i < Length; i++)
        {
            cp = buildPrefabs.bpf.prefabs[save.objID[i]].GetComponent<cubeProps>();
            Vector3 rotCOM = partPositions[i] + partRotations[i] * cp.COMOffset;
            moi = moi + new Vector3((rotCOM.x * rotCOM.x), (rotCOM.y * rotCOM.y), (rotCOM.z * rotCOM.z)) * cp.mass;
            
            parts[i] = cp.battlePF.GetComponent<shipPart>();
        }
        float minInertia = 200;
        moi.x = Mathf.Clamp(moi.x, minInertia, float.PositiveInfinity);
        moi.y = Mathf.Clamp(moi.y, minInertia, float.PositiveInfinity);
        moi.z = Mathf.Clamp(moi.z, minInertia, float.PositiveInfinity);
        for (int i = 0; i < Length; i++)
        {
            cp = buildPrefabs.bpf.prefabs[save.objID[i]].GetComponent<cubeProps>();
            neighbors[i] = findSaveNeighbors(parts, hangar, i, allTrans);
        }
        // centerOfMass was reset to zero after recentring, so the hull's centre of mass is its
        // origin.
        GameObject newShip = createNode(anchor, pos, shipRotation, mass, centerOfMass, moi, Length, ai);
        shipManager sm = newShip.GetComponent<shipManager>();
        if (ai)
        {
            newShip.GetComponent<NetworkIdentity>().localPlayerAuthority = false;
            newShip.GetComponent<shipManager>().isAI = true;
            GameObject go = GameObject.Instantiate(sm.autoCaptainModule, sm.transform);
            sm.aiBrain = go.GetComponent<AutoPilot>();
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
        } else
        {
            newShip.GetComponent<NetworkIdentity>().localPlayerAuthority = true;
        }
        newShip.GetComponent<shipManager>().team = team;
        for (int i = 0; i < Length; i++)
        {
            shipPart sp = parts[i];
            // Destroy is deferred to the end of the frame, so this part's temporary transform does
            // not vanish during the loop.
            Object.Destroy(allTrans[i].gameObject);
            addPartToNode(newShip, sp.buildGO.GetComponent<cubeProps>().battlePF, partPositions[i],
                partRotations[i], neighbors[i].ToArray(), i, save.savedWeaponGroups[i], anchor);
            
        }
        newShip.tag = "Default";
        newShip.GetComponent<Rigidbody>().isKinematic = false;
        if (anchor != null)
        {
            anchor.GetComponent<playercontrol>().RpcResetKinematic(newShip);
            anchor.GetComponent<playercontrol>().RpcSetShipTeam(newShip, team);
        }
        return newShip;
    }
    /// <summary>
    /// Accepts a save only if all arrays exist and are at least as long as objID, with extra
    /// entries ignored. Each ID must index the build catalog, and each part's cell and rotated
    /// brother cells must lie in the grid. An empty save passes.
    /// </summary>
    private static bool IsBuildableSave(saveData2 s)
    {
        if (s == null || s.objID == null || s.posx == null || s.posy == null || s.posz == null
            || s.rotx == null || s.roty == null || s.rotz == null || s.rotw == null || s.savedWeaponGroups == null)
        {
            return false;
        }
        int n = s.objID.Length;
        if (s.posx.Length < n || s.posy.Length < n || s.posz.Length < n || s.rotx.Length < n
            || s.roty.Length < n || s.rotz.Length < n || s.rotw.Length < n || s.savedWeaponGroups.Length < n)
        {
            return false;
        }
        int prefabCount = buildPrefabs.bpf.prefabs.Count();
        for (int i = 0; i < n; i++)
        {
            if (s.objID[i] < 0 || s.objID[i] >= prefabCount)
            {
                return false;
            }
            Vector3 p = new Vector3(s.posx[i], s.posy[i], s.posz[i]);
            if (!InHangar(p))
            {
                return false;
            }
            Quaternion r = new Quaternion(s.rotx[i], s.roty[i], s.rotz[i], s.rotw[i]);
            float m = Mathf.Sqrt(r.x * r.x + r.y * r.y + r.z * r.z + r.w * r.w);
            // Written as !(m > 0) so that both a zero and a NaN magnitude are rejected.
            if (!(m > 0f))
            {
                return false;
            }
            // Normalised so a scaled quaternion yields the same rotated brother offsets as the
            // unit rotation used when building.
            r = new Quaternion(r.x / m, r.y / m, r.z / m, r.w / m);
            foreach (Vector3 v in buildPrefabs.bpf.prefabs[s.objID[i]].GetComponent<cubeProps>().brothers)
            {
                if (!InHangar(r * v + p))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Rounds each coordinate before the range test: 48.4 → 48 is inside, 48.6 → 49 is outside,
    /// -0.4 → 0 is inside.
    /// </summary>
    private static bool InHangar(Vector3 p)
    {
        int x = Mathf.RoundToInt(p.x);
        int y = Mathf.RoundToInt(p.y);
        int z = Mathf.RoundToInt(p.z);
        return 0 <= x && x < 49 && 0 <= y && y < 49 && 0 <= z && z < 49;
    }

    /// <summary>
    /// Returns the indices of parts joined to part pNum. Two parts are joined when a face of one
    /// points into a cell of the other, the two faces point in opposite directions, and their
    /// cardinal masks are compatible.
    /// </summary>
    public static List<int> findSaveNeighbors(shipPart[] allParts, int[,,] hangar, int pNum, Transform[] allTrans)
    {

        GameObject part = allTrans[pNum].gameObject;
        List<int> neighbors = new List<int>();
        List<Vector3> parentBrothers = new List<Vector3>();
        List<Vector3> parentCardinals = new List<Vector3>();
        cubeProps cp = allParts[pNum].buildGO.GetComponent<cubeProps>();
        // The offset list starts with the part's own cell, followed by each brother cell rotated
        // into place.
        parentBrothers.Add(new Vector3(0, 0, 0));
        foreach (Vector3 v in cp.brothers)
        {
            parentBrothers.Add(part.transform.TransformDirection(v));
        }
        parentCardinals.AddRange(cp.GetComponent<hitpoints>().cardinal.ToList());
        for (int i = 0; i < parentCardinals.Count(); i++)
        {
            // Each cell has six cardinals, so cardinal i belongs to cell i / 6 (integer division):
            // for i = 7, 7 / 6 = 1, 1 - 0.4 = 0.6 rounds to 1, the first brother.
            parentCardinals[i] = part.transform.TransformDirection(parentCardinals[i]) + parentBrothers[Mathf.RoundToInt(i / 6 - 0.4f)];
        }
        for (int i = 0; i < parentCardinals.Count(); i++)
        {
            GameObject nn = null;
            Transform trans = null;
            int cardX = Mathf.RoundToInt(part.transform.position.x) + Mathf.RoundToInt(parentCardinals[i].x);
            int cardY = Mathf.RoundToInt(part.transform.position.y) + Mathf.RoundToInt(parentCardinals[i].y);
            int cardZ = Mathf.RoundToInt(part.transform.position.z) + Mathf.RoundToInt(parentCardinals[i].z);

            // Faces that point outside the grid are skipped.
            if (0 <= cardX && cardX < 49 && 0 <= cardY && cardY < 49 && 0 <= cardZ && cardZ < 49)
            {
                // Cells owned by pNum itself are ignored, so a multi-cell part never joins with
                // itself.
                if (hangar[cardX, cardY, cardZ] > -1 & hangar[cardX, cardY, cardZ] != pNum)
                {
                    nn = allParts[hangar[cardX, cardY, cardZ]].buildGO;
                    trans = allTrans[hangar[cardX, cardY, cardZ]];
                }
                if (nn != null)
                {
                    List<Vector3> childBrothers = new List<Vector3>();
                    List<Vector3> childCardinals = new List<Vector3>();
                    childBrothers.Add(new Vector3(0, 0, 0));
                    foreach (Vector3 v in nn.GetComponent<cubeProps>().brothers)
                    {
                        childBrothers.Add(trans.transform.TransformDirection(v));
                    }
                    childCardinals.AddRange(nn.GetComponent<hitpoints>().cardinal.ToList());
                    for (int x = 0; x < childCardinals.Count(); x++)
                    {
                        childCardinals[x] = trans.transform.TransformDirection(childCardinals[x]) + childBrothers[Mathf.RoundToInt(x / 6 - 0.4f)];
                    }
                    for (int j = 0; j < childCardinals.Count(); j++)
                    {
                        // Both sides equal each other only when the two rotated face directions
                        // cancel, meaning the faces point opposite ways; Unity's Vector3 ==
                        // compares approximately.
                        if ((childCardinals[j] + parentCardinals[i] == childBrothers[Mathf.RoundToInt(j / 6 - 0.4f)] + parentBrothers[Mathf.RoundToInt(i / 6 - 0.4f)]))
                        {
                            int j_mask = nn.GetComponent<hitpoints>().cardinalMask[j];
                            int i_mask = cp.GetComponent<hitpoints>().cardinalMask[i];
                            // Two mask-3 faces also require the parts' right axes to agree within
                            // 0.01; otherwise this face pair is skipped and the search goes on.
                            if (j_mask == 3 & i_mask == 3) // axle rotation compatibility check
                            {
                                if ((part.transform.right - trans.transform.right).magnitude > 0.01f)
                                {
                                    continue;
                                }
                            }

                            // Equal masks join, except when both are 4, and 4 joins only with 5:
                            // 2-2 joins, 4-4 does not, 4-5 does.
                            if (j_mask == i_mask & (j_mask != 4 & i_mask != 4) || j_mask == 5 & i_mask == 4 || j_mask == 4 & i_mask == 5)
                            {
                                neighbors.Add(hangar[cardX, cardY, cardZ]);
                                // One match per parent face is enough. The same index can still
                                // appear once for each face of pNum that touches that part.
                                break;
                            }
                        }
                    }
                }
            }
            nn = null;
        }
        return neighbors;
    }

    public static saveData2 TextToSave(byte[] arrBytes)
    {

        // The bytes are copied to a memory stream and rewound, because Write leaves the position
        // at the end, where Deserialize would find nothing.
        using (var memStream = new MemoryStream())
        {
            var binForm = new BinaryFormatter();
            binForm.Binder = new SaveDataBinder();
            memStream.Write(arrBytes, 0, arrBytes.Length);
            memStream.Seek(0, SeekOrigin.Begin);
            // The binder rejects any other type by throwing SerializationException. A stream whose
            // root is the legacy saveData passes the binder but fails this cast with
            // InvalidCastException.
            return (saveData2)binForm.Deserialize(memStream);
        }
    }

    /// <summary>
    /// Lets ship bytes hold only the save types (saveData2, and the hangar's legacy saveData) and
    /// the arrays, lists and primitives they are made of.
    /// </summary>
    internal sealed class SaveDataBinder : SerializationBinder
    {
        /// <summary>
        /// The two save types are matched by full name alone, whatever assembly name the stream
        /// records.
        /// </summary>
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(saveData).FullName)
            {
                return typeof(saveData);
            }
            if (typeName == typeof(saveData2).FullName)
            {
                return typeof(saveData2);
            }
            // Any other type must resolve with its recorded assembly and pass IsAllowed; if not,
            // deserialization stops with SerializationException.
            System.Type t = System.Type.GetType(typeName + ", " + assemblyName, false);
            if (t != null && IsAllowed(t))
            {
                return t;
            }
            throw new SerializationException("Unexpected type in save data: " + typeName);
        }

        /// <summary>
        /// Recursively unwraps arrays and List&lt;T&gt;: List&lt;float&gt;[] leads to
        /// List&lt;float&gt; and then float, which is allowed; string is allowed; a Dictionary is
        /// not.
        /// </summary>
        private static bool IsAllowed(System.Type t)
        {
            if (t.IsArray)
            {
                return IsAllowed(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsAllowed(t.GetGenericArguments()[0]);
            }
            return t.IsPrimitive || t == typeof(string);
        }
    }
}
