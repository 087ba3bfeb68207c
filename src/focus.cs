/*
 * Lets the player build a vehicle in the garage from grid-aligned parts. Each frame Update reads
 * input and raycasts forward from this transform. It moves a ghost preview of the selected part,
 * plus a copy mirrored across mirrorLineX, onto the face under the crosshair, and places or
 * deletes parts on click. Every placed part is written into the shared garage.cubes grid (0 to 48
 * per axis) once for each cell it fills, including each brother cell. After every placement or
 * deletion the chunks list of connected groups is rebuilt through findNeighbors, and
 * paintSmallerChunks paints every group but the largest with invalidMaterial.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using System.Runtime.ExceptionServices;
using UnityEngine.UI;
using System.Security.Permissions;
using UnityEngine.Diagnostics;
using UnityEngine.SocialPlatforms.Impl;

public class focus : MonoBehaviour
{
    /// <summary>
    /// Spawned at each placed part's position and destroyed 3.5 seconds later.
    /// </summary>
    public GameObject placementSound;
    /// <summary>
    /// Read by placeValidCube and create to block the mirror copy or tint the mirror ghost red; no
    /// code in this class assigns it.
    /// </summary>
    public static bool isGhostcubeMColliding = false;
    /// <summary>
    /// Read by create; while true no placement happens and the main ghost shows ghostOffRed.
    /// </summary>
    public static bool isGhostcubeColliding = false;

    /// <summary>
    /// ghostOn marks a placeable spot, ghostOffRed a blocked one, and ghostOff everything else,
    /// including open menus.
    /// </summary>
    public Material ghostOn;
    public Material ghostOff;
    public Material ghostOffRed;

    public GameObject wand, ghostCube;

    /// <summary>
    /// Part prefabs taken from buildPrefabs in Awake; an index into this array is both a part's
    /// ObjID and a value of pInd.
    /// </summary>
    public GameObject[] obj;
    private GameObject freshCube;
    /// <summary>
    /// Empty object created in Start and used only to carry the rotation that drawWand hands to the
    /// wand.
    /// </summary>
    private GameObject theoryCube;

    private Vector3 crLoc;
    /// <summary>
    /// Cell picked in create: the hit point pushed half a unit along the surface normal, then
    /// rounded. For example, a hit at (3.5, 2.2, 4.1) with normal (1, 0, 0) gives (4, 2, 4).
    /// </summary>
    private Vector3 fPos;

    public GameObject garageFunctions;

    /// <summary>
    /// Bit flags, so modes can be combined and are tested with bitwise AND.
    /// </summary>
    public enum MenuMode
    {
        none = 0b_0,
        hud = 0b_1,
        parts = 0b_10,
        verif = 0b_100,

    }

    private MenuMode _mm;
    /// <summary>
    /// Setting hud shows the HUD and setting verif hides it. The verif test runs second, so a value
    /// holding both flags leaves the HUD hidden, and none leaves it unchanged.
    /// </summary>
    public MenuMode mm
    {
        get
        {
            return _mm;
        }
        set
        {
            _mm = value;
            if ((value & MenuMode.hud) > 0)
            {
                HUD.SetActive(true);
            }
            if ((value & MenuMode.verif) > 0)
            {
                HUD.SetActive(false);
            }

        }
    }
    

    public int[] rotCor;
    /// <summary>
    /// Set by gaze when the gazed-at root object changes; cleared by updateHUD once the tooltip has
    /// been refilled.
    /// </summary>
    bool newTarg;
    /// <summary>
    /// Root object of whatever the gaze ray hit this frame, or null when nothing was hit.
    /// </summary>
    public static GameObject passTarg;
    public RaycastHit hitData;

    private int _pInd;

    /// <summary>
    /// value must be a valid index into obj. The setter stores it, updates the firepower bar,
    /// rebuilds both ghosts, redraws the wand and then resets the attachment-face cycle, so the
    /// ghost always starts on the new part's first face.
    /// </summary>
    public int pInd
    {
        get { return _pInd; }
        set
        {
            _pInd = value;

            garageFunctions.GetComponent<garage>().UpdateNextFPBar(obj[value].GetComponent<cubeProps>().firepower);


            RebuildGhostCube();
            drawWand();
            offsetGhost(true);
        }
    }

    /// <summary>
    /// True while the menus are open; Update skips all building input until it is false again.
    /// </summary>
    public static bool menuTog;

    public GameObject menus, HUD;

    public GameObject ghostCubeM; //mirror image ghostCube

    /// <summary>
    /// Quarter turns (0 to 3) of the ghost about the hit surface normal, wrapped by rotateCreation.
    /// </summary>
    private int rotInc; 

    public bool createCustomCubes; 
    public float customHP, customMass;
    public int customCPU, customCost;
    public string customName;
    public bool mirrorMode = true;
    /// <summary>
    /// A mirrored x is 2 * mirrorLineX - x. With 24, x = 20 maps to 28, and x = 24 maps to itself.
    /// </summary>
    public float mirrorLineX = 24f;

    public Text[] cubeStatDisps, cubeStatNames;

    public List<GameObject> wave2Cubes = new List<GameObject>(); //all the cubes that have been mirrored in the custom cube tab 
    public List<Vector3> linkableBros = new List<Vector3>();
    public List<Vector3> broCards = new List<Vector3>();
    /// <summary>
    /// updateOrphansAdd merges sets when a new part joins them, and updateOrphansRemove splits them
    /// when a part goes.
    /// </summary>
    public List<HashSet<GameObject>> chunks = new List<HashSet<GameObject>>(); //usefull for when a vehicle is split into parts

    [SerializeField]
    private RectTransform statsContent;

    public GameObject cubeNameDisp;

    public GameObject depot;

    public int undoVal;

    public GameObject targetInfo;

    float flashTime;
    float H, V, S;
    Renderer rend;
    Color flashNorm;
    GameObject flashTarg;
    Color flashEnd;

    /// <summary>
    /// -1 means the attachment face is on the part's primary cell; 0 and above index the brother
    /// cell whose faces are offered. offsetGhost treats values at or past the brother count as a
    /// return to the primary cell.
    /// </summary>
    private int cycler = -1;

    /// <summary>
    /// Extra rotation that turns the chosen attachment face toward the surface being built on.
    /// </summary>
    private Quaternion rotOff = Quaternion.identity;

    public GameObject bpfPrefab;
    public Material invalidMaterial;

    /// <summary>
    /// Position, within the current cell's six faces, of the face last chosen; -1 restarts the
    /// search at the first face.
    /// </summary>
    private int jMax = -1;

    /// <summary>
    /// Order in which offsetGhost tries the primary cell's six cardinal entries.
    /// </summary>
    private int[] slidingFaces = { 4, 5, 0, 1, 2, 3 };

    /// <summary>
    /// Instances of the selected prefab parented under ghostCube and ghostCubeM, replaced on every
    /// RebuildGhostCube.
    /// </summary>
    private GameObject subGhost, subGhostM;

    /// <summary>
    /// posOff is the chosen cell's offset from the part origin (zero for the primary cell); newDown
    /// is that cell's chosen cardinal vector.
    /// </summary>
    private Vector3 posOff, newDown;
    /// <summary>
    /// Index into cardinal and cardinalMask of the chosen face; isConnectionFace reads its mask.
    /// </summary>
    int face;

    /// <summary>
    /// Runs before Start, so obj is filled before Start sets pInd. Each prefab is stamped with its
    /// own index, so instances carry an ObjID that maps back into obj.
    /// </summary>
    private void Awake()
    {
        mm = MenuMode.hud;

        obj = bpfPrefab.GetComponent<buildPrefabs>().prefabs;

        for (int i = 0; i < obj.Length; i++)
        {
            obj[i].GetComponent<hitpoints>().ObjID = i;
        }
    }


    /// <summary>
    /// Locks the cursor for building. It replaces the ghostCube and ghostCubeM fields with scene
    /// clones, so later material and collider changes touch the clones and not the assigned
    /// objects. Setting pInd to 0 then builds the first ghost.
    /// </summary>
    void Start()
    {
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;

        theoryCube = new GameObject();
        ghostCube = Instantiate(ghostCube, new Vector3(0, 0, 5), Quaternion.identity);
        ghostCubeM = Instantiate(ghostCubeM, new Vector3(0, 0, 5), Quaternion.identity);

        undoVal = 0;
        mirrorLineX = 24;
        createCustomCubes = false;
        pInd = 0;


        // Menus start closed, matching the locked cursor.
        menuTog = false; menus.GetComponent<menu>().toggleMenus(false);

        
    }

    /// <summary>
    /// Flips the mirror ghost's active state on its own rather than setting it from mirrorMode, so
    /// the two agree afterward only if they agreed before.
    /// </summary>
    void togMirMode()
    {
        mirrorMode = !mirrorMode;
        ghostCubeM.SetActive(!ghostCubeM.activeSelf);
    }

    /// <summary>
    /// Fills the stat panel for the selected part. Stats past the end of statNames show "0", and
    /// the second loop hides every card whose text is "0", so a real stat of "0" is hidden too.
    /// Visible cards are stacked in depot slots and the scroll content is resized to fit them.
    /// </summary>
    public void updateCustomCubeDisplays()
    {
        var cp = obj[pInd].GetComponent<cubeProps>();
        cubeNameDisp.GetComponent<Text>().text = cp.cubeName;

        for (int i = 0; i < cubeStatDisps.Length; i++)
        {
            if (i < cp.ps.statNames.Length)
            {
                cubeStatDisps[i].text = cp.ps.statValues[i];
                cubeStatNames[i].text = cp.ps.statNames[i];
            }
            else cubeStatDisps[i].text = "0";
        }
        // j counts the cards shown so far, minus one; depot.positions[j] is the slot of the latest
        // shown card.
        float ySize = 0;
        int j = -1;

        for (int i=0; i < cubeStatDisps.Length; i++)
        {
            if (cubeStatDisps[i].text == "0") //inactive stat cards
            {
                cubeStatDisps[i].transform.parent.gameObject.SetActive(false);          
                // A hidden card is parked one slot past the last shown card.
                cubeStatDisps[i].transform.parent.GetComponent<RectTransform>().anchoredPosition = depot.GetComponent<cubeDepot>().positions[j+1];
            }
            else //active stat cards
            {
                if (!cubeStatDisps[i].transform.parent.gameObject.activeSelf)
                {
                    // A card that was hidden starts from the previous shown card's slot, clamped
                    // to slot 0, before sliding into its own. For example, the third visible card
                    // (j = 1 here) starts at positions[1] and lerps to positions[2].
                    cubeStatDisps[i].transform.parent.GetComponent<RectTransform>().anchoredPosition = depot.GetComponent<cubeDepot>().positions[Mathf.Max(j, 0)];

                }
                j++;
                cubeStatDisps[i].transform.parent.gameObject.SetActive(true); 
                // Each shown card adds its own height (half the text's preferred height plus 15)
                // and a 32 gap. Text 40 high gives a 35-high card and adds 67.
                ySize += (((cubeStatDisps[i].preferredHeight) / 2) + 15+32);
                cubeStatDisps[i].transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(160, ((cubeStatDisps[i].preferredHeight) / 2) + 15);
                cubeStatDisps[i].transform.parent.GetComponent<custCube>().startLerp(depot.GetComponent<cubeDepot>().positions[j]);
            }
        }
        // Only the height changes, so the scroll view's width stays as set in the scene.
        statsContent.sizeDelta = new Vector2(statsContent.sizeDelta.x, ySize);
    }

    

    /// <summary>
    /// Tab is ignored while verif is set, but force toggles regardless of the key and of verif.
    /// Opening advances a quest step, frees the cursor, hides the HUD and greys both ghosts.
    /// Closing locks the cursor again and shows the HUD unless verif is set.
    /// </summary>
    public void togMenus(bool force=false)
    {
        if ((Input.GetButtonDown("tab") && (mm & MenuMode.verif) != MenuMode.verif) || force)
        {
            if (menuTog) //if menu is active, untog
            {
                //change cursor
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked; //lock the cursor for the HUD

                if ((mm & MenuMode.verif) != MenuMode.verif)
                {
                    HUD.SetActive(true);
                }
                
                menus.GetComponent<menu>().toggleMenus(false);
                menuTog = false;
            }
            else //if menu is innactive, tog
            {
                //change cursor
                QuestManager.qm.AdvanceQuest(0, 5, false);
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None; //free the cursor
                menus.GetComponent<menu>().toggleMenus(true);
                HUD.SetActive(false);
                menuTog = true;

                setMats(ghostCube, ghostOff);
                setMats(ghostCubeM, ghostOff);
            }
        }
    }

    void shiftMirrorLine(int shift) //depricated
    {
        // Integer division: a shift of 3 moves the line by 1, and a shift of 1 does not move it.
        mirrorLineX += shift / 2;
    }


    /// <summary>
    /// Returns the parts whose faces meet homecube's faces head-on with compatible masks.
    /// homecube's own cells are cleared first so it cannot find itself, and they are written back
    /// only when destructive is false. generateChunk relies on destructive calls leaving visited
    /// parts out of the grid.
    /// </summary>
    public List<GameObject> findNeighbors(GameObject homecube, int partType, bool destructive)
    {
        //can be destructive, enabling -1 in the partType slot sets the function to search for neighbors regardless of type


        List < GameObject > connectedObj = new List<GameObject>();
        List<Vector3> brosAndHomecube = new List<Vector3>();
        brosAndHomecube.Add(new Vector3(0, 0, 0));
        List<Vector3> connectionPoints = new List<Vector3>();
        foreach (Vector3 v in homecube.GetComponent<cubeProps>().brothers) { brosAndHomecube.Add(homecube.transform.TransformDirection(v)); }
        
        for (int i = 0; i < brosAndHomecube.Count(); i++) 
        {
            garage.cubes[Mathf.RoundToInt(homecube.transform.position.x + brosAndHomecube[i].x), Mathf.RoundToInt(homecube.transform.position.y + brosAndHomecube[i].y), Mathf.RoundToInt(homecube.transform.position.z + brosAndHomecube[i].z)] = null;
        }
        connectionPoints.AddRange(homecube.GetComponent<hitpoints>().cardinal); 
        for (int i = 0; i < connectionPoints.Count(); i++)
        {
            // cardinal holds six entries per cell, first the primary cell's and then each
            // brother's in order. Entry i belongs to cell round(i / 6 - 0.4): entries 0 to 5 give
            // 0 (5/6 - 0.4 is about 0.43), 6 gives 1 (0.6), 11 gives 1 and 12 gives 2.
            connectionPoints[i] = homecube.transform.TransformDirection(connectionPoints[i]) + brosAndHomecube[Mathf.RoundToInt((float)i/6-0.4f)];
        }  //make a list of cardinal points from connectionpoints
        for (int i = 0; i < connectionPoints.Count(); i++)
        {
            bool coz = false;
            GameObject foundObject;
            // The face vector points from its cell into the adjacent cell, so rounding the sum
            // gives the grid index of the possible neighbor.
            int x = Mathf.RoundToInt(homecube.transform.position.x) + (int)Mathf.Round(connectionPoints[i].x);
            int y = Mathf.RoundToInt(homecube.transform.position.y) + (int)Mathf.Round(connectionPoints[i].y);
            int z = Mathf.RoundToInt(homecube.transform.position.z) + (int)Mathf.Round(connectionPoints[i].z);
            // Faces pointing out of the 0 to 48 grid are skipped before garage.cubes is indexed.
            if (-1 < x && x < 49 && -1 < y && y < 49 && -1 < z && z < 49) 
            {
                foundObject = garage.cubes[x, y, z]; //relies on a transformed list of homecube's neighbor locations
                if (foundObject != null)
                {
                    // A partType of -1 accepts neighbors of any type.
                    if (foundObject.GetComponent<cubeProps>().type != partType && partType != -1) { coz = true; } //shouldnt be obligate connection if the objects are different types

                    if (coz == false)
                    {
                        List<Vector3> brosAndFoundObjectCube = new List<Vector3>();
                        brosAndFoundObjectCube.Add(new Vector3(0, 0, 0));
                        List<Vector3> foundObjectConnectionPoints = new List<Vector3>();
                        foreach (Vector3 v in foundObject.GetComponent<cubeProps>().brothers) { brosAndFoundObjectCube.Add(foundObject.transform.TransformDirection(v)); }
                        foundObjectConnectionPoints.AddRange(foundObject.GetComponent<hitpoints>().cardinal);
                        for (int j = 0; j < foundObjectConnectionPoints.Count(); j++)
                        {
                            foundObjectConnectionPoints[j] = foundObject.transform.TransformDirection(foundObjectConnectionPoints[j]) + brosAndFoundObjectCube[Mathf.RoundToInt((float)j / 6 - 0.4f)];
                        }  //make a list of cardinal points from connectionpoints
                        for (int j = 0; j < foundObjectConnectionPoints.Count(); j++)
                        {
                            // Both tests must hold. The neighbor's face j must point into
                            // homecube's cell i, and homecube's face i must point into the
                            // neighbor's cell j. Each is allowed a squared error of 0.01, which is
                            // 0.1 units.
                            if ((foundObjectConnectionPoints[j] + foundObject.transform.position-(brosAndHomecube[Mathf.RoundToInt((float)i / 6 - 0.4f)]+homecube.transform.position)).sqrMagnitude < 0.01f 
                                && (connectionPoints[i] + homecube.transform.position-(brosAndFoundObjectCube[Mathf.RoundToInt((float)j / 6 - 0.4f)] + foundObject.transform.position)).sqrMagnitude < 0.01f)
                            {
                                //make sure that the connecting faces are opposites
                                int tf = foundObject.GetComponent<hitpoints>().cardinalMask[j];
                                // Masks connect when they are equal and not 4, or when one is 4
                                // and the other 5; two faces with mask 3 also need matching right
                                // vectors.
                                int ti = homecube.GetComponent<hitpoints>().cardinalMask[i];
                                if (tf == 3 && ti == 3)
                                {
                                        if ((homecube.transform.right - foundObject.transform.right).magnitude > 0.01f) { continue; } //continue prevents a triple pipe intersection if the right direction is misaligned
                                }

                                if ((tf == ti && tf != 4 && ti != 4) || (tf == 5 && ti == 4) || (tf == 4 && ti == 5))
                                {
                                    connectedObj.Add(foundObject);
                                    // Stops after the first matching face of this neighbor.
                                    // connectedObj can still hold one part more than once when
                                    // several of homecube's faces meet it.
                                    break;
                                }
                            }
                        }
                    }

                }
            }
            foundObject = null;
        }
        // Writes homecube back into every cell it was cleared from.
        if (destructive == false)
        {
            for (int i = 0; i < brosAndHomecube.Count(); i++)
            {
                garage.cubes[Mathf.RoundToInt(homecube.transform.position.x + brosAndHomecube[i].x), Mathf.RoundToInt(homecube.transform.position.y + brosAndHomecube[i].y), Mathf.RoundToInt(homecube.transform.position.z + brosAndHomecube[i].z)] = homecube;
            }
        }
        return connectedObj;
    }

    /// <summary>
    /// Each coordinate is rounded before the range check, so 48.6 rounds to 49 and fails.
    /// </summary>
    bool withinBoundsAndEmpty(Vector3 vect)
    {
        if (0 <= Mathf.RoundToInt(vect.x) && Mathf.RoundToInt(vect.x) < 49 && 0 <= Mathf.RoundToInt(vect.y) && Mathf.RoundToInt(vect.y) < 49 && 0 <= Mathf.RoundToInt(vect.z) && Mathf.RoundToInt(vect.z) < 49 && (garage.cubes[Mathf.RoundToInt(vect.x), Mathf.RoundToInt(vect.y), Mathf.RoundToInt(vect.z)] == null))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The bounds half of withinBoundsAndEmpty; create and findShift apply it to every placement
    /// cell through TrueForAll.
    /// </summary>
    bool withinBounds(Vector3 vect)
    {
        if (0 <= Mathf.RoundToInt(vect.x) && Mathf.RoundToInt(vect.x) < 49 && 0 <= Mathf.RoundToInt(vect.y) && Mathf.RoundToInt(vect.y) < 49 && 0 <= Mathf.RoundToInt(vect.z) && Mathf.RoundToInt(vect.z) < 49)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Accepts a placement when the gaze hit an axis-aligned face. On a part, the ghost's anchor
    /// cell, placementLocations[cycler + 1], must sit one cardinal step from a cell of that part,
    /// and the two face masks must be compatible under the rule findNeighbors uses. Any
    /// axis-aligned face of the garage object is accepted.
    /// </summary>
    bool isConnectionFace(List<Vector3> placementLocations, RaycastHit gazeRay)
    {
        GameObject lookedAtCube = gazeRay.collider.transform.root.gameObject;
        if (Mathf.Abs(gazeRay.normal.x) > .999f ^ Mathf.Abs(gazeRay.normal.y) > .999f ^ Mathf.Abs(gazeRay.normal.z) > .999f) //looking at a face of the collider
        {
            if (lookedAtCube.GetComponent<cubeProps>() != null) //if the thing was a cube
            {
                List<Vector3> lookedAtBrosAndPos = new List<Vector3>();
                lookedAtBrosAndPos.Add(lookedAtCube.transform.position);
                foreach (Vector3 v in lookedAtCube.GetComponent<cubeProps>().brothers) { lookedAtBrosAndPos.Add(lookedAtCube.transform.TransformDirection(v) + lookedAtCube.transform.position); }
                // passTarg is the root that gaze stored from this same hit, so it is the same
                // object as lookedAtCube.
                for (int i = 0; i < passTarg.GetComponent<hitpoints>().cardinal.Count(); i++) 
                {
                    // Entries with a zero vector mark faces that cannot connect. Vector3 ==
                    // compares approximately, so small float error in the transformed offsets
                    // still matches.
                    if (lookedAtCube.GetComponent<hitpoints>().cardinal[i].magnitude != 0 && placementLocations[cycler + 1] - lookedAtBrosAndPos[Mathf.RoundToInt((float)i / 6 - 0.4f)] == lookedAtCube.transform.TransformDirection(lookedAtCube.GetComponent<hitpoints>().cardinal[i]))
                    {
                        int tf = lookedAtCube.GetComponent<hitpoints>().cardinalMask[i];
                        int ti = obj[pInd].GetComponent<hitpoints>().cardinalMask[face];
                        if ((tf == ti && tf != 4 && ti != 4) || (tf == 5 && ti == 4) || (tf == 4 && ti == 5)) { lookedAtCube = null; return true; }
                    }
                }
                lookedAtCube = null;
                return false;
            }
            else if (lookedAtCube.GetComponent<garage>() != null)
            {
                lookedAtCube = null;
                return true;
            }
            lookedAtCube = null;
            return false;
            
        }
        lookedAtCube = null;
        return false;
    }

    /// <summary>
    /// Indexes garage.cubes without a range check, so callers must pass cells already known to be
    /// in bounds.
    /// </summary>
    bool vacancyAvailable(Vector3 vect)
    {
        if (garage.cubes[Mathf.RoundToInt(vect.x), Mathf.RoundToInt(vect.y), Mathf.RoundToInt(vect.z)] != null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Asks the garage to shift the whole build so the new part fits in the 49-cell grid, and
    /// returns the total shift applied. Vector3.zero means a shift failed, none was needed or the
    /// part still does not fit; callers treat zero as "do not place".
    /// </summary>
    Vector3 findShift(List<Vector3> vects)
    {
        // Each garage shift moves the build by one cell and returns whether it succeeded. The
        // first failure abandons the search with zero.
        Vector3 shift = new Vector3(0,0,0);
        // Only the first axis the primary cell leaves is shifted, one step at a time. X is not
        // shifted in mirror mode, as that would move the build off the mirror line.
        if (vects[0].x < 0) { if (!mirrorMode && garageFunctions.GetComponent<garage>().shiftR(true)) shift += Vector3.right; else return Vector3.zero; }
        else if (vects[0].x > 48) { if (!mirrorMode && garageFunctions.GetComponent<garage>().shiftL(true)) shift += Vector3.left; else return Vector3.zero; }
        else if (vects[0].y < 0) { if (garageFunctions.GetComponent<garage>().shiftU(true)) shift += Vector3.up; else return Vector3.zero; }
        else if (vects[0].y > 48) { if (garageFunctions.GetComponent<garage>().shiftD(true)) shift += Vector3.down; else return Vector3.zero; }
        else if (vects[0].z < 0) { if (garageFunctions.GetComponent<garage>().shiftF(true)) shift += Vector3.forward; else return Vector3.zero; }
        else if (vects[0].z > 48) { if (garageFunctions.GetComponent<garage>().shiftB(true)) shift += Vector3.back; else return Vector3.zero; }
        
        // hold keeps the shift from before this brother, so each loop applies only the steps still
        // missing. A brother at x = -2, after a +1 primary shift, needs round(0 + 2 - 1) = 1 more
        // shiftR.
        if (obj[pInd].GetComponent<cubeProps>().isMulti)
        {
            for (int i=1; i< obj[pInd].GetComponent<cubeProps>().brothers.Count()+1; i++)
            {
                Vector3 hold = shift;

                if (Mathf.RoundToInt(vects[i].x) < 0 && !mirrorMode) //left shiftR
                {
                    for (int j = 0; j < Mathf.RoundToInt(0f - vects[i].x - hold.x); j++) { if (garageFunctions.GetComponent<garage>().shiftR(true)) shift += Vector3.right; else return Vector3.zero; };
                }
                else if (Mathf.RoundToInt(vects[i].x) > 48 && !mirrorMode) //right shiftL
                {
                    for (int j = 0; j < Mathf.RoundToInt(vects[i].x + hold.x - 48f); j++) { if (garageFunctions.GetComponent<garage>().shiftL(true)) shift += Vector3.left; else return Vector3.zero; };
                }
                if (Mathf.RoundToInt(vects[i].y) < 0) //down shiftU
                {
                    for (int j = 0; j < Mathf.RoundToInt(0f - vects[i].y - hold.y); j++) { if (garageFunctions.GetComponent<garage>().shiftU(true)) shift += Vector3.up; else return Vector3.zero; };
                }
                else if (Mathf.RoundToInt(vects[i].y) > 48) //up shiftD
                {
                    for (int j = 0; j < Mathf.RoundToInt(vects[i].y + hold.y - 48f); j++) { if (garageFunctions.GetComponent<garage>().shiftD(true)) shift += Vector3.down; else return Vector3.zero; };
                }
                if (Mathf.RoundToInt(vects[i].z) < 0) //forward shiftF
                {
                    for (int j = 0; j < Mathf.RoundToInt(0f - vects[i].z - hold.z); j++) { if (garageFunctions.GetComponent<garage>().shiftF(true)) shift += Vector3.forward; else return Vector3.zero; };
                }
                else if (Mathf.RoundToInt(vects[i].z) > 48) //backward shiftB
                {
                    for (int j = 0; j < Mathf.RoundToInt(vects[i].z + hold.z - 48f); j++) { if (garageFunctions.GetComponent<garage>().shiftB(true)) shift += Vector3.back; else return Vector3.zero; };
                }

                // vects stays unshifted; this shifted copy is what the bounds test reads.
                var vectors = new List<Vector3>();
                for (int j = 0; j < vects.Count(); j++)
                {
                   vectors.Add(vects[j] + shift);
                }
                // The search stops once every cell fits after the shift so far.
                if (vectors.TrueForAll(withinBounds)) //recalculate vects based on shifts here
                {
                    break;
                }
            }
        }
        // A part that still does not fit is not placed.
        return vects.TrueForAll(v => withinBounds(v + shift)) ? shift : Vector3.zero;
    }

    /// <summary>
    /// Instantiates the selected part at placePos and writes all its cells into the grid before
    /// calling updateOrphansAdd, because findNeighbors reads the grid. In mirror mode the reflected
    /// cells are checked after the first copy is written. A cell on the mirror line, such as x = 24
    /// with mirrorLineX = 24, reflects onto the new part itself, so no mirror copy is made.
    /// </summary>
    private void placeValidCube(Vector3 placePos)
    {
        CrosshairManager.crosshair.HitMarker(-1);
        bool cMc = true;
        List<Vector3> placements = new List<Vector3>();
        placements.Add(placePos);
        if (obj[pInd].GetComponent<cubeProps>().isMulti) //adding locations of brother cubes
        {

            // Brother offsets are turned by the ghost's current rotation, which is the rotation
            // the part is given below.
            foreach (Vector3 v in obj[pInd].GetComponent<cubeProps>().brothers) { placements.Add(placePos + ghostCube.transform.TransformDirection(v)); }
        }
        // Resets the undo state before the build changes.
        garageFunctions.GetComponent<garage>().resetUndo();
        freshCube = Instantiate(obj[pInd], placePos, Quaternion.identity);

        Destroy(Instantiate(placementSound, placePos, Quaternion.identity), 3.5f);

        freshCube.GetComponent<hitpoints>().ObjID = pInd;
        // Snaps the part to whole cells and its Euler angles to whole degrees.
        freshCube.transform.position = RoundVect(placePos);
        freshCube.transform.rotation = Quaternion.Euler(RoundVect(ghostCube.transform.rotation.eulerAngles));

        cubeProps fcCP = freshCube.GetComponent<cubeProps>();

        // Groupable parts start in weapon group 0.
        if (fcCP.groupable) setWeaponGroup(fcCP.gameObject, 0);

        // placeValidCube passes 1 and deleteFun passes -1 for the same part data.
        garageFunctions.GetComponent<garage>().updateAnalytics(1, freshCube.GetComponent<cubeProps>());

        foreach (Vector3 v in placements)
        {
            garage.cubes[Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z)] = freshCube;
        }
        freshCube.GetComponent<hitpoints>().createBackup(0);
        updateOrphansAdd(freshCube);
        if (mirrorMode) 
        {
            //make a mirror cube too
            for (int i=0; i<placements.Count(); i++)
            {
                // Reflection changes only x, so y and z stay valid and only x is range-checked
                // below.
                placements[i] = new Vector3(2*mirrorLineX - placements[i].x, placements[i].y, placements[i].z);
            }
            foreach (Vector3 v in placements)
            {
                // Any reflected cell that is out of range or occupied blocks the whole mirror
                // copy.
                if (0 <= v.x && v.x < 49 && garage.cubes[Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z)] == null)
                {
                }
                else 
                {
                    
                    cMc = false;
                }
            }
            if (cMc == true && isGhostcubeMColliding == false) //place a mirror cube
            {

                Destroy(Instantiate(placementSound, placements[0], Quaternion.identity), 3.5f);

                // The mirror copy takes the mirror ghost's rotation, which create reflected from
                // the main ghost.
                freshCube = Instantiate(obj[pInd], placements[0], ghostCubeM.transform.rotation);
                freshCube.GetComponent<hitpoints>().ObjID = pInd;

                fcCP = freshCube.GetComponent<cubeProps>();

                if (fcCP.groupable) setWeaponGroup(fcCP.gameObject, 0);

                garageFunctions.GetComponent<garage>().updateAnalytics(1,freshCube.GetComponent<cubeProps>());

                foreach (Vector3 v in placements)
                {
                    garage.cubes[Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z)] = freshCube;
                }
                freshCube.GetComponent<hitpoints>().createBackup(0);
                updateOrphansAdd(freshCube);
            }

        }
        
        // Refills the tooltip for the current target, which now shows the new part.
        freshCube = null;
        updateHUD();

    }
    

    private Vector3 RoundVect(Vector3 vect)
    {
        return new Vector3(Mathf.RoundToInt(vect.x), Mathf.RoundToInt(vect.y), Mathf.RoundToInt(vect.z));
    }

    /// <summary>
    /// A new part with no connected neighbors becomes a chunk of its own. Otherwise every chunk
    /// holding a neighbor is merged with the new part into one set that replaces them. For example,
    /// touching one part of A and one part of B turns A and B into A ∪ B ∪ {newCube}. If neighbors
    /// exist but none is in any chunk, chunks is left as it was.
    /// </summary>
    public void updateOrphansAdd(GameObject newCube) 
    {
        List<GameObject> neighbors = findNeighbors(newCube, -1, false);
        if (neighbors.Count() == 0) //newCube is disconnected
        {
            HashSet<GameObject> ch = new HashSet<GameObject>();
            ch.Add(newCube);
            chunks.Add(ch);

        }
        else
        {
            HashSet<GameObject> ch = new HashSet<GameObject>();
            List<HashSet<GameObject>> workSpace = new List<HashSet<GameObject>>();
            foreach (GameObject thisNeigh in neighbors)
            {
                foreach (HashSet<GameObject> hs in chunks)
                {
                    
                    if (hs.Contains(thisNeigh)) //if the workindex chunk contains a neighbor object, combine it with the "supreme/master" chunk workSpace
                    {
                        // The new part is added to the existing set too, but that set is removed
                        // below in favor of ch.
                        hs.Add(newCube);
                        foreach (GameObject ob in hs) //for each cube in the found chunk, add them to "ch"
                        {
                            ch.Add(ob);
                        }
                        workSpace.Add(hs);
                        // Only the first chunk holding this neighbor is merged.
                        break; //breaks current loop, continues to loop  
                    }
                }
            }
            if (workSpace.Count() > 0)
            {
                foreach (HashSet<GameObject> hs in workSpace)
                {
                    // When two neighbors share a chunk it appears twice in workSpace, and the
                    // second Remove finds nothing.
                    chunks.Remove(hs);
                }
                chunks.Add(ch);
            }
            ch = null;
            workSpace = null;
            
        }
        paintSmallerChunks();
        neighbors = null;
        newCube = null;

    }

    /// <summary>
    /// Gathers the parts with cubeProps.type 1 that lie within five neighbor layers of startPart,
    /// counting startPart itself.
    /// </summary>
    List<GameObject> searchForStructure(GameObject startPart) {

        HashSet<GameObject> chunk = generateChunk(startPart, -1, 5);
        List<GameObject> structures = new List<GameObject>();

        foreach (GameObject go in chunk) if (go.GetComponent<cubeProps>().type == 1) structures.Add(go);

        startPart = null;
        return structures;
    }

    //tell us when cubes get disconnected

    public void updateOrphansRemove(GameObject removeCube) 
    {
        // nC becomes the last chunk holding removeCube. If none holds it, nC stays a new empty set
        // and the Remove below does nothing.
        HashSet<GameObject> nC = new HashSet<GameObject>();
        foreach (HashSet<GameObject> hs in chunks)
        {
            if (hs.Contains(removeCube))
            {
                nC = hs;
            }
        }
        chunks.Remove(nC);
        // The destructive search leaves removeCube's cells empty in the grid, so the chunks
        // rebuilt below cannot grow through it.
        List<GameObject> neighbors = findNeighbors(removeCube, -1, true);
        foreach (GameObject go in neighbors) {
            bool containmentIssue = false;
            // A neighbor already swept into a chunk rebuilt from an earlier neighbor is skipped,
            // so neighbors that still connect to each other end up in one chunk.
            foreach (HashSet<GameObject> hs in chunks) { if (hs.Contains(go)) { containmentIssue = true; } }

            if (containmentIssue==false)
            {
                HashSet<GameObject> chunk = generateChunk(go, 1, 1000);
                chunks.Add(chunk);
                chunk = null;
            }
            // Writes the neighbor back into the grid, wherever it was left.
            instateCube(go, 1);
        }
        nC = null;
        neighbors = null;
        paintSmallerChunks();
        
    }

    /// <summary>
    /// Restores a placed part's look from its prefab by ObjID. Child renderers are paired by their
    /// order in GetComponentsInChildren, so the instance must keep its prefab's renderer count and
    /// order. Assigning .materials gives the renderer its own material instances.
    /// </summary>
    private void resetMats(GameObject target) 
    {
        //base cube
        if (target.GetComponent<Renderer>() != null)
        {
            target.GetComponent<Renderer>().materials = obj[target.GetComponent<hitpoints>().ObjID]
                .GetComponent<Renderer>().sharedMaterials;
        }

        //childCubes
        Renderer[] rendyO = obj[target.GetComponent<hitpoints>().ObjID].GetComponentsInChildren<Renderer>();
        int i = 0;
        foreach (Renderer rend in target.GetComponentsInChildren<Renderer>())
        {
            rend.materials = rendyO[i].sharedMaterials;
            i++;
        }
        
    }
    /// <summary>
    /// Paints every existing part with invalidMaterial, then walks chunks keeping the largest seen
    /// so far. Each chunk at least that large is restored and the previous leader is repainted.
    /// Sizes [3, 5, 5] restore chunk 0, then chunk 1 (repainting 0), then chunk 2 (repainting 1),
    /// so ties go to the later chunk.
    /// </summary>
    private void paintSmallerChunks() 
    {
        foreach (cubeProps x in garageFunctions.GetComponent<garage>().partsThatExist)
        {
            setPartMats(x.gameObject, invalidMaterial);
        }
        int v = 0;
        int u = -1;

        for (int i = 0; i < chunks.Count(); i++)
        {
            if (chunks[i].Count()>=v) 
            {
                v = chunks[i].Count();
                foreach (GameObject go in chunks[i])
                {
                    resetMats(go);
                }
                if (u >= 0)
                {
                    foreach(GameObject go in chunks[u])
                    {
                        setPartMats(go, invalidMaterial);
                    }
                }
                u = i;
                
            }
        }
    }

    /// <summary>
    /// Breadth-first search from startCube over connected parts. Visited parts are cleared from the
    /// grid so later layers cannot find them again. It stops when a layer comes back empty or after
    /// maxDist further layers, then writes every part in the result back into the grid.
    /// </summary>
    private HashSet<GameObject> generateChunk(GameObject startCube, int chunkType, int maxDist) 
    {
        

        HashSet<GameObject> chunk = new HashSet<GameObject>();
        HashSet<GameObject> thisLayer = new HashSet<GameObject>();
        chunk.Add(startCube);

        // This destructive call also leaves startCube's own cells empty.
        foreach (GameObject go in findNeighbors(startCube, -1, true)) { thisLayer.Add(go); }

        HashSet<GameObject> nextLayer = new HashSet<GameObject>();
        foreach (GameObject go in thisLayer)
        {
            // The first layer is cleared before the loop so its parts are not found again as
            // neighbors of one another.
            instateCube( go, -1);
            chunk.Add(go);
        }

        int nChunks = 1;
        int z = 0;
        // With maxDist 5 the chunk holds startCube, the first ring and at most five more rings.
        while (nChunks != 0 && z < maxDist)
        {

            nChunks = 0;
            foreach (GameObject go in thisLayer) //foreach item in thisLayer, add its neighbors to nextLayer and decrement them from the cubes[,,] array
            {
                foreach (GameObject goo in findNeighbors(go, -1, true)) {
                    nextLayer.Add(goo);
                }
                
            }      
            
            foreach (GameObject go in nextLayer) 
            {
                //add the contents of nextLayer to chunk
                chunk.Add(go);
                // nChunks counts the parts found in this layer; a layer of zero ends the loop.
                nChunks++;
            }
            //replace the contents of thisLayer with the contents of nextLayer, keeping the cubes[,,] array decremented
            thisLayer.Clear();
            foreach (GameObject go in nextLayer) {
                instateCube(go, -1);
                thisLayer.Add(go); 
            }
            //clear nextLayer
            nextLayer.Clear();
            
            z++;
        }
        
        // startCube is written back here and again by the loop below, since chunk contains it.
        instateCube(startCube, 1);
        
        
        foreach (GameObject go in chunk)
        {
            instateCube( go, 1);
        }
        
        
        thisLayer = null;
        nextLayer = null;


        return chunk;
    }

    /// <summary>
    /// Writes homecube into all of its cells (mod 1) or clears them (mod -1); other values do
    /// nothing. Cells come from the current transform, so the part must not have moved since it was
    /// written.
    /// </summary>
    public void instateCube(GameObject homecube, int mod) //-1 negative, 1 positive
    {
        if (mod == -1) //decrements homecube from the cube array
        {
            List<Vector3> brosAndHomecube = new List<Vector3>();
            brosAndHomecube.Add(new Vector3(0, 0, 0));
            foreach (Vector3 v in homecube.GetComponent<cubeProps>().brothers) { brosAndHomecube.Add(homecube.transform.TransformDirection(v)); }

            for (int i = 0; i < brosAndHomecube.Count(); i++)
            {
                garage.cubes[Mathf.RoundToInt(homecube.transform.position.x + brosAndHomecube[i].x), Mathf.RoundToInt(homecube.transform.position.y + brosAndHomecube[i].y), Mathf.RoundToInt(homecube.transform.position.z + brosAndHomecube[i].z)] = null;
            }
        }
        else if (mod == 1) //updates/instates homecube into the cube array
        {
            List<Vector3> brosAndHomecube = new List<Vector3>();
            brosAndHomecube.Add(new Vector3(0, 0, 0));
            foreach (Vector3 v in homecube.GetComponent<cubeProps>().brothers) { brosAndHomecube.Add(homecube.transform.TransformDirection(v)); }
            for (int i = 0; i < brosAndHomecube.Count(); i++)
            {
                garage.cubes[Mathf.RoundToInt(homecube.transform.position.x + brosAndHomecube[i].x), Mathf.RoundToInt(homecube.transform.position.y + brosAndHomecube[i].y), Mathf.RoundToInt(homecube.transform.position.z + brosAndHomecube[i].z)] = homecube;
            }
        }
    }

    /// <summary>
    /// Replaces each ghost's preview with a fresh instance of the selected prefab at local
    /// identity, painted ghostOff. Colliders on layer 2 move to layer 13 (14 on the mirror ghost),
    /// and colliders on other layers are removed, except ones already on 13 or 14. Destroy takes
    /// effect at the end of the frame, so the old preview's colliders are still in colls and
    /// handled the same way.
    /// </summary>
    public void RebuildGhostCube()
    {
        Destroy(subGhost);

        subGhost = Instantiate(obj[pInd], ghostCube.transform);
        subGhost.transform.localPosition = Vector3.zero;
        subGhost.transform.localRotation = Quaternion.identity;
        subGhost.transform.localScale = Vector3.one;
        setMats(subGhost, ghostOff);
        

        Collider[] colls = ghostCube.GetComponentsInChildren<Collider>();

        foreach (Collider c in colls)
        {
            if (c.gameObject.layer == 2) c.gameObject.layer = 13;
            else if (c.gameObject.layer != 13) Destroy(c);
        }

        Destroy(subGhostM);

        subGhostM = Instantiate(obj[pInd], ghostCubeM.transform);
        subGhostM.transform.localPosition = Vector3.zero;
        subGhostM.transform.localRotation = Quaternion.identity;
        subGhostM.transform.localScale = Vector3.one;
        setMats(subGhostM, ghostOff);
        

        Collider[] collsM = ghostCubeM.GetComponentsInChildren<Collider>();
        foreach (Collider c in collsM)
        {
            if (c.gameObject.layer == 2) c.gameObject.layer = 14;
            else if (c.gameObject.layer != 14) Destroy(c);
        }
    }

    /// <summary>
    /// Fits the ghost to the gazed-at face, then runs five checks: connection face (bC), bounds
    /// (bT), vacancy of every cell (bV) and of the anchor cell (bEVA), and uprightness (bO). The
    /// result decides both the ghost color and whether a press of axis places the part. The pInd
    /// parameter hides the field, and Update passes the field's value.
    /// </summary>
    private void create(int pInd, float dist, string axis)
    {
        if (hitData.collider != null)
        {
            //checking creation validity
            fPos.x = Mathf.Round(hitData.point.x + (hitData.normal.x) * .5f);
            fPos.y = Mathf.Round(hitData.point.y + (hitData.normal.y) * .5f);
            fPos.z = Mathf.Round(hitData.point.z + (hitData.normal.z) * .5f);

            var v = ghostCube.transform;
            Vector3 hP = fPos;
            v.position = fPos; //move cube to prefab graph location

            // Turns the ghost's up axis onto the hit normal; rotOff then turns the chosen face
            // toward the surface.
            v.rotation = Quaternion.identity * Quaternion.FromToRotation(Vector3.up, hitData.normal); //rotate to hitData surface normal

            v.Rotate(rotOff.eulerAngles, Space.World);


            // Moves the part so the chosen cell, not the part origin, sits in the hit cell.
            v.position -= v.TransformDirection(posOff);
            fPos -= v.TransformDirection(posOff);


            // Quarter turns pivot on the hit cell about the normal, so the chosen cell stays put
            // while the rest of the part swings around it.
            v.RotateAround(hP, hitData.normal, 90 * rotInc); //this section is to freely rotate the part

            fPos = v.position;

            if (mirrorMode)
            {
                var pM = v.TransformPoint(posOff);
                pM = new Vector3(2*mirrorLineX - pM.x,pM.y,pM.z);

                // The mirror ghost takes the reflected x, and its up and forward axes are
                // reflected through the plane with normal Vector3.right. It is then turned by the
                // prefab's rotCor quarter turns about world Y.
                ghostCubeM.transform.position = new Vector3(2*mirrorLineX - fPos.x, fPos.y, fPos.z);
                ghostCubeM.transform.up = Vector3.Reflect(v.up, Vector3.right);
                ghostCubeM.transform.LookAt(ghostCubeM.transform.position + Vector3.Reflect(v.forward, Vector3.right), ghostCubeM.transform.up);
                ghostCubeM.transform.Rotate(0, 90 * obj[pInd].GetComponent<cubeProps>().rotCor, 0, Space.World);
            }

            List<Vector3> placementLocations = new List<Vector3>();
            placementLocations.Add(v.position);

            if (obj[pInd].GetComponent<cubeProps>().isMulti) //adding locations of brother cubes
            {

                foreach (Vector3 brother in obj[pInd].GetComponent<cubeProps>().brothers) { placementLocations.Add(v.position+ghostCube.transform.TransformDirection(brother)); }


            }
            // Brother cells use ghostCube's rotation, which is v, so they match the cells
            // placeValidCube will fill.
            bool bC = isConnectionFace(placementLocations, hitData);
            bool bT = placementLocations.TrueForAll(withinBounds);
            bool bV;
            bool bEVA, bO;

            // A dot product above 0.9 allows a tilt of about 25.8 degrees from straight up.
            if (Vector3.Dot(Vector3.up, v.up) > 0.9f | !obj[pInd].GetComponent<cubeProps>().mustBeUpright) bO = true; //ghostcube can't be crooked if it must be upright
            else bO = false;

            // Vacancy is read only for in-bounds cells, because vacancyAvailable does not
            // range-check; out-of-bounds cells count as vacant and are left to findShift.
            if (bT == true)
            {
                bEVA = vacancyAvailable(fPos);
                bV = placementLocations.TrueForAll(vacancyAvailable);

            }
            else { bEVA = true; bV = true; }
            // All checks pass: a press places the part, otherwise both ghosts show ghostOn.
            if (bT == true && bC == true && bV == true && isGhostcubeColliding == false && bO == true)
            {
                if (Input.GetButtonDown(axis))
                {
                    placeValidCube(v.position);
                }
                else
                {
                    setMats(ghostCube, ghostOn);
                    if (mirrorMode)
                    {
                        setMats(ghostCubeM, ghostOn);
                    }
                    
                }
            }
            else if (bT == false && bC == true && isGhostcubeColliding == false && bO == true)
            {
                // The part is off the grid but otherwise valid. A press asks findShift to move the
                // whole build, and the part is placed offset by the same amount so it stays on the
                // face the player aimed at. A zero result places nothing.
                if (Input.GetButtonDown(axis))
                {
                    //read leftover shiftage so we can shift the ghostcube
                    Vector3 pV = findShift(placementLocations);
                    if (pV != Vector3.zero) { placeValidCube(v.position + pV); }
                    else { setMats(ghostCube, ghostOn);
                        if (mirrorMode) { setMats(ghostCubeM, ghostOn); } else { setMats(ghostCubeM, ghostOff); } 
                    }
                }
                else { setMats(ghostCube, ghostOn);
                    if (mirrorMode) { setMats(ghostCubeM, ghostOn); } else { setMats(ghostCubeM, ghostOff); } 
                }
            }
            else if (bV == false | bEVA == false | isGhostcubeColliding == true | bO == false && bC == true) { setMats(ghostCube, ghostOffRed); 
                if (mirrorMode == true && isGhostcubeColliding == true && isGhostcubeMColliding == true) { setMats(ghostCubeM, ghostOffRed); } else { setMats(ghostCubeM, ghostOff); }
            }
            else if ((bEVA == false && bV == false) || bC == false) { setMats(ghostCube, ghostOff); setMats(ghostCubeM, ghostOff); }
            else { setMats(ghostCube, ghostOff); setMats(ghostCubeM, ghostOff); }
        }
        else { setMats(ghostCube, ghostOff); setMats(ghostCubeM, ghostOff); }
    }

    /// <summary>
    /// Sets every material slot on target and its child renderers to mat. The root's slot count
    /// comes from the selected prefab. GetComponentsInChildren also returns the target's own
    /// renderer, so the loop writes the root again with its own slot count.
    /// </summary>
    public void setMats(GameObject target, Material mat)
    {
        Material[] materials;
        //base cube material check
        if (target.GetComponent<Renderer>() != null)
        {
            materials = new Material[obj[pInd].GetComponent<Renderer>().sharedMaterials.Length];
            for (int i = 0; i < materials.Length; i++) { materials[i] = mat; }

            target.GetComponent<Renderer>().materials = materials;
        }

        //child cube parts material check
        Renderer[] rendy = target.GetComponentsInChildren<Renderer>();

        foreach(Renderer r in rendy)
        {
            materials = new Material[r.sharedMaterials.Length];
            for (int i = 0; i < materials.Length; i++) { materials[i] = mat; }

            r.materials = materials;
            materials = null;

        }
    }

    /// <summary>
    /// Same as setMats, except that the root's slot count comes from the target's own prefab
    /// through ObjID, so it fits any placed part and not only the selected one.
    /// </summary>
    void setPartMats(GameObject target, Material mat) //for changing the meshrenderers onto red ghostMaterials
    {
        //base cube material check
        Material[] materials;
        if (target.GetComponent<Renderer>() != null)
        {
            materials = new Material[obj[target.GetComponent<hitpoints>().ObjID].GetComponent<Renderer>().sharedMaterials.Length];
            for (int i = 0; i < materials.Length; i++) { materials[i] = mat; }

            target.GetComponent<Renderer>().materials = materials;
        }
        materials = null;

        //child cube parts material check
        Renderer[] rendy = target.GetComponentsInChildren<Renderer>();

        foreach (Renderer r in rendy)
        {
            materials = new Material[r.sharedMaterials.Length];
            for (int i = 0; i < materials.Length; i++) { materials[i] = mat; }

            r.materials = materials;
            materials = null;

        }
    }


    /// <summary>
    /// Casts up to 300 units along this transform's forward with a fixed layer mask. The root of
    /// whatever is hit becomes passTarg, and any change of target, including losing it, sets
    /// newTarg. The crosshair is enlarged over parts, and tooltips are refreshed on each frame
    /// where newTarg is still set.
    /// </summary>
    private void gaze()
    {
        Physics.Raycast(new Ray(transform.position, transform.forward), out hitData, 300, 8187);

        if (hitData.collider != null)
        {
            if (hitData.collider.transform.root.gameObject != passTarg)
            {
                passTarg = hitData.collider.gameObject.transform.root.gameObject;
                newTarg = true;
            }
            
        }
        else if (null != passTarg)
        {
            passTarg = null;
            newTarg = true;
        }

        if (CrosshairManager.crosshair != null) {
            if (passTarg != null && passTarg.GetComponent<cubeProps>() != null) {
                CrosshairManager.crosshair.baseBloomMult = 1.5f;
            } else {
                CrosshairManager.crosshair.baseBloomMult = 1f;
            }
        }

        if (newTarg) UI_HangarManager.HangarHUD.UpdateToolTips(passTarg);
    }

    /// <summary>
    /// Wheel up or F adds a quarter turn and wheel down removes one, wrapping 3 + 1 to 0 and 0 - 1
    /// to 3. The wand is redrawn each time, and rotating with pInd 16 advances a quest step.
    /// </summary>
    void rotateCreation()
    {
        if (Input.GetAxis("Wheel")>0)
        {
            rotInc++;
            if (rotInc > 3) { rotInc = 0; }
            drawWand();
            if (pInd == 16)
            {
                QuestManager.qm.AdvanceQuest(0, 25, false);
            }
        }
        else if (Input.GetAxis("Wheel")<0)
        {
            rotInc--;
            if (rotInc < 0) { rotInc = 3; }
            drawWand();
            if (pInd == 16)
            {
                QuestManager.qm.AdvanceQuest(0, 25, false);
            }
        }
        else if (Input.GetButtonDown("f"))
        {
            rotInc++;
            if (rotInc > 3) { rotInc = 0; }
            drawWand();
            if (pInd == 16)
            {
                QuestManager.qm.AdvanceQuest(0, 25, false);
            }
        }
    }

    /// <summary>
    /// Moves the attachment face to the next usable face, one whose cardinal vector is longer than
    /// 0.5. It tries the primary cell's faces in slidingFaces order, then each brother's six faces
    /// in turn, and then wraps back to the primary cell. reset sets cycler to 1000, so the primary
    /// branch runs and starts again from its first face.
    /// </summary>
    void offsetGhost(bool reset=false)
    {
        if (reset) {
            cycler = 1000;
            jMax = -1;
        }

        // The last face of this cell was used, so the search moves on to the next cell.
        if (jMax == 5)
        {
            cycler++;
            jMax = -1;
        }

        if (cycler >= obj[pInd].GetComponent<cubeProps>().brothers.Count() || cycler == -1)
        {
            cycler = -1; //re-assign on complete list
            posOff = Vector3.zero; //uses primary offset
            for (int i = 0; i < 6; i++)
            {
                int index = slidingFaces[i];
                if (obj[pInd].GetComponent<hitpoints>().cardinal[index].magnitude > 0.5f && i > jMax)
                {
                    face = index;
                    newDown = obj[pInd].GetComponent<hitpoints>().cardinal[index];
                    jMax = i;
                    break;
                }
                else if (i == 5) { jMax = -1; }
            }

            rotOff = Quaternion.FromToRotation(Vector3.up, newDown);
            if (Mathf.RoundToInt(Vector3.Angle(Vector3.down, newDown))==0)
            {
                rotOff = Quaternion.Euler(new Vector3(0, 0, 0));
                rotOff.w = 0;
            }

            // A face was found on the primary cell, so posOff stays zero and the search ends.
            if (jMax != -1) { return; } //prevent infinite recursion from an arithmetic failure

            // The primary cell has no further face. A single-cell part starts over; a multi-cell
            // part goes on to brother 0.
            if (obj[pInd].GetComponent<cubeProps>().brothers.Count() == 0) { offsetGhost(true); } //reset because it's a single cube
            else 
            {
                if (jMax == -1)
                {
                    jMax = -1;
                    cycler = 0;
                    offsetGhost(false);
                }
            }

            return;
        }

        //doing secondary cubes

        for (int i = 0; i < 6; i++)
        {
            // Brother cycler's faces are the six-entry block after the primary's: cycler 0 reads
            // entries 6 to 11 and cycler 1 reads entries 12 to 17.
            int z = i+(cycler+1) * 6;
            if (obj[pInd].GetComponent<hitpoints>().cardinal[z].magnitude > 0.5f && i > jMax) 
            {
                face = z;
                newDown = obj[pInd].GetComponent<hitpoints>().cardinal[z];
                jMax = i; 
                break;
            }
            else if (i==5) 
            { 
                jMax =-1; 
                cycler++; 
                // i is set to -1 and then incremented by the loop, so the next brother starts at
                // face 0.
                i = -1;
                // Every brother is exhausted, so the cycle returns to the primary cell.
                if (cycler >= obj[pInd].GetComponent<cubeProps>().brothers.Count())
                {
                    offsetGhost(true); 
                    return;
                }
            }
        }
        posOff = obj[pInd].GetComponent<cubeProps>().brothers[cycler];

        rotOff = Quaternion.FromToRotation(Vector3.up, newDown);
        // When newDown is nearly Vector3.up, FromToRotation is close to identity, and a half turn
        // about Z is used instead.
        if (rotOff.eulerAngles.magnitude < 1)
        {
            print("fixed");
            rotOff = Quaternion.Euler(0, 0, 180);
        }

        else if (Vector3.Angle(Vector3.down,newDown) < 1) { rotOff = Quaternion.identity; rotOff.w = 0; print("same dir");  }
    }

    /// <summary>
    /// The pick-cube button on a placed part makes its ObjID the selected part, which through the
    /// pInd setter rebuilds the ghost, and then refreshes the stat panel.
    /// </summary>
    private void copyCubeToHand()
    {
        if (Input.GetButtonDown("pick cube") && passTarg!=null && passTarg.GetComponent<hitpoints>() != null)
        {
            CrosshairManager.crosshair.HitMarker(-1);
            pInd = passTarg.GetComponent<hitpoints>().ObjID;

            updateCustomCubeDisplays();

        }
    }

    public void drawWand()
    {
        theoryCube.transform.localRotation = Quaternion.identity;
        // rotInc 2 gives no turn, and rotInc 0 gives -180 degrees about Y.
        theoryCube.transform.Rotate(new Vector3(0,90*(rotInc-2),0));
        wand.GetComponent<currentCube>().updateWand(obj[pInd], theoryCube.transform);
    }

    /// <summary>
    /// Removes the part from its weapon group, stores a backup, updates the analytics and splits
    /// chunks, in that order. updateOrphansRemove still needs the part's transform and grid cells.
    /// The part is then deactivated rather than destroyed, and its cells are cleared.
    /// </summary>
    public void deleteFun(GameObject deleteCube) 
    {
        CrosshairManager.crosshair.HitMarker(-1);
        setWeaponGroup(deleteCube, -1);
        deleteCube.GetComponent<hitpoints>().createBackup(1);
        garageFunctions.GetComponent<garage>().updateAnalytics(-1, deleteCube.GetComponent<cubeProps>());
        updateOrphansRemove(deleteCube);

        deleteCube.SetActive(false);
        garage.cubes[Mathf.RoundToInt(deleteCube.transform.position.x), Mathf.RoundToInt(deleteCube.transform.position.y), Mathf.RoundToInt(deleteCube.transform.position.z)] = null;
        if (deleteCube.GetComponent<cubeProps>().isMulti) //clearing locations of brother cubes
        {
            // Brother cells come from the part's current transform, matching how placeValidCube
            // wrote them.
            foreach (Vector3 v in deleteCube.GetComponent<cubeProps>().brothers) { garage.cubes[Mathf.RoundToInt(deleteCube.transform.position.x + deleteCube.transform.TransformDirection(v).x), Mathf.RoundToInt(deleteCube.transform.position.y + deleteCube.transform.TransformDirection(v).y), Mathf.RoundToInt(deleteCube.transform.position.z + deleteCube.transform.TransformDirection(v).z)] = null; }
        }
        deleteCube = null;
        updateHUD();
    }

    void delete()
    {

        // Acts only on a right click while something is gazed at.
        if (Input.GetButtonDown("rmb") && passTarg != null)
        {
            
            if (passTarg.layer == 8 || passTarg.layer == 12) //allows the delete only if it's a cube or bridge
            {
                // Parts flagged undeleteable are never removed, either directly or as a mirror.
                if (!passTarg.GetComponent<cubeProps>().undeleteable)
                {
                    
                    // Resets the undo state before the first deletion.
                    garageFunctions.GetComponent<garage>().resetUndo();
                    //delete the cube
                    deleteFun(passTarg);
                    //if mirror mode, delete the mirrored cube
                    if (mirrorMode)
                    {
                        
                        // A part on the mirror line would be its own mirror, so no second deletion
                        // is tried.
                        if (Mathf.RoundToInt(passTarg.transform.position.x) != Mathf.RoundToInt(mirrorLineX))
                        {
                            // The mirror cell is found from the primary position only. The part
                            // there is deleted only when it is the same kind and not undeleteable.
                            if (garage.cubes[Mathf.RoundToInt(2 * (mirrorLineX) - passTarg.transform.position.x), Mathf.RoundToInt(passTarg.transform.position.y), Mathf.RoundToInt(passTarg.transform.position.z)] != null)
                            {
                                GameObject findMirror = garage.cubes[Mathf.RoundToInt(2 * (mirrorLineX) - passTarg.transform.position.x), Mathf.RoundToInt(passTarg.transform.position.y), Mathf.RoundToInt(passTarg.transform.position.z)];
                                if (findMirror.GetComponent<hitpoints>().ObjID == passTarg.GetComponent<hitpoints>().ObjID && !findMirror.GetComponent<cubeProps>().undeleteable) deleteFun(findMirror);
                                findMirror = null;
                            }

                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes a groupable part from the group named by its current groupNum, then, for groupNum 0
    /// or above, records and joins the new group. A negative groupNum only removes the part.
    /// Non-groupable parts are ignored, and the chalk boards are refreshed after every change.
    /// </summary>
    public void setWeaponGroup(GameObject weapon, int groupNum)
    {
        garage theG = garageFunctions.GetComponent<garage>();
        if (weapon.GetComponent<cubeProps>().groupable) 
        {
            theG.weaponGroups[weapon.GetComponent<cubeProps>().groupNum].Remove(weapon);
            if (groupNum >= 0)
            {
                weapon.GetComponent<cubeProps>().groupNum = groupNum;
                theG.weaponGroups[groupNum].Add(weapon);
            }
            theG.UpdateChalkBoards();
        }
    }

    /// <summary>
    /// Keys 1 to 4 put the gazed-at part in groups 0 to 3, and the tooltip is refreshed to show it.
    /// </summary>
    void weaponGrouping()
    {
        if (passTarg != null && passTarg.GetComponent<cubeProps>() != null)
        {
            if (Input.GetKeyDown("1")) { setWeaponGroup(passTarg, 0); updateHUD(); }
            else if (Input.GetKeyDown("2")) { setWeaponGroup(passTarg, 1); updateHUD(); }
            else if (Input.GetKeyDown("3")) { setWeaponGroup(passTarg, 2); updateHUD(); }
            else if (Input.GetKeyDown("4")) { setWeaponGroup(passTarg, 3); updateHUD(); }
        }
    }

    /// <summary>
    /// Clearing newTarg keeps Update from refilling the tooltip every frame until gaze sees a new
    /// target.
    /// </summary>
    private void updateHUD()
    {
        newTarg = false;
        UI_HangarManager.HangarHUD.PopulateToolTip(passTarg);
        
    }
        

    // Update is called once per frame
    void Update()
    {

        // Menus are handled first, so a Tab press that opens them stops building input in the same
        // frame. rotateCreation and gaze run before create, so the turn and hitData it uses are
        // this frame's.
        togMenus(false);
        if (!menuTog && (mm & MenuMode.verif) != MenuMode.verif)
        {
            rotateCreation();
            gaze();
            weaponGrouping();
            if (Input.GetKeyDown(KeyCode.R))
            {
                // R moves the ghost to the next attachment face.
                offsetGhost(false);
            }

            create(pInd, 3f, "lmb"); //this is the statement that induces placement through button presses

            copyCubeToHand();
            delete();
            // Refills the tooltip when the target changed and no action this frame has done so
            // already.
            if (newTarg) updateHUD();

        }
    }
}
