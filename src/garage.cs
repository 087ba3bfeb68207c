/*
 * Runs the airship build garage: a 49×49×49 grid of parts, running statistics and meters, an
 * undo/redo log, whole-build shifts and rotation, an in-memory snapshot, and saving, loading and
 * deleting files. Each add or remove of a part goes through updateAnalytics with +1 or -1, whether
 * it comes from editing, loading, rotation or undo. That call updates the totals, center of mass,
 * part lists, quest stages and displays, and raises a flag that Update turns into one violation
 * check. The grid, snapshot and undo lists are static, and the undo position lives in undoVal on
 * the focus component, so both scripts must keep them consistent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Networking;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public class garage : MonoBehaviour
{
    /// <summary>
    /// Grid of placed parts indexed by whole-number world position, 0..48 on each axis. A part that
    /// spans several cells is referenced from every cell it fills, and its transform position
    /// matches the index of one of them. Loops compare index with position so that each part is
    /// handled once, at that cell.
    /// </summary>
    public static GameObject[,,] cubes = new GameObject[49, 49, 49];
    /// <summary>
    /// Snapshot used by the k and l keys: inactive clones named with a " backup" suffix, stored at
    /// each part's own cell.
    /// </summary>
    public static GameObject[,,] savedCubes = new GameObject[49, 49, 49];
    private string meterState = "MeterState";
    /// <summary>
    /// Set in Awake so other scripts can reach this garage through the static field.
    /// </summary>
    public static GameObject garageObj;
    /// <summary>
    /// Undo log, parallel to undoReason: entry n is the part acted on (null for a shift) and
    /// undoReason[n] is its action code. focus.undoVal counts the steps currently undone, so the
    /// next step to undo is at Count - undoVal - 1 and the next to redo is at Count - undoVal.
    /// </summary>
    public static List<GameObject> undoCubes = new List<GameObject>();
    /// <summary>
    /// Codes as actualUndo and actualRedo treat them: 0 a placed part; 9 and 1 a deleted part,
    /// where 1 also restores the weapon group on undo; 2 a color swap; 3 to 8 the shifts logged by
    /// shiftL, shiftD, shiftB, shiftU, shiftF and shiftR in that order.
    /// </summary>
    public static List<int> undoReason = new List<int>();
    [SerializeField]
    private focus fc;
    /// <summary>
    /// Filled and emptied by updateAnalytics according to the sign of mod, and cleared by
    /// resetAnalytics.
    /// </summary>
    public HashSet<cubeProps> partsThatExist;//keep track of existing list of parts for dismantling
    public GameObject primaryScript;
    public string saveName;
    public GameObject nameSaver;
    public GameObject nameLoader;
    public GameObject menus;
    [SerializeField]
    public int partCount = 0;
    [SerializeField]
    private Text partCountText;
    [SerializeField]
    private Text firepowerText;
    public int totalHP = 0;
    public int totalPressure = 0;
    [SerializeField]
    private Text totalPressureText;
    public int totalDraw = 0;
    [SerializeField]
    private Text totalDrawText;
    public float totalMass = 0;
    public int totalLift = 0;
    public int totalPropulsion = 0;
    public int totalRudd = 0;
    public int totalBallast = 0;
    public int totalFirepower = 0;
    [SerializeField]
    private Text rawFirepowerText;
    /// <summary>
    /// Multiplier applied to each part's firepower before it enters totalFirepower, and to the
    /// preview in UpdateNextFPBar.
    /// </summary>
    public float fpMult;
    /// <summary>
    /// Count of parts with the control type; stage 35 of quest 0 stays complete while it is above
    /// zero.
    /// </summary>
    public int controlStations = 0;
    public GameObject XCOM;
    public GameObject YCOM;
    public GameObject ZCOM;
    /// <summary>
    /// Mass-weighted center of the build in world units, kept incrementally by updateCOM and moved
    /// by one unit on each shift.
    /// </summary>
    public float xCOM;
    public float yCOM;
    public float zCOM;
    public GameObject armorDisp;
    public GameObject cpuDisp;
    public GameObject massDisp;
    public GameObject costDisp;
    /// <summary>
    /// Part names and their counts as parallel lists: partsListCt[n] counts partsList[n], and a row
    /// is dropped when its count reaches zero.
    /// </summary>
    public List<string> partsList;
    public List<int> partsListCt;
    public GameObject partNameDisp;
    public GameObject partCountDisp;
    private bool abort = false;
    /// <summary>
    /// One list of part objects per weapon group, groupCt lists in all; UpdateChalkBoards reads the
    /// first four, so groupCt must be at least 4.
    /// </summary>
    public List<GameObject>[] weaponGroups;
    [SerializeField]
    private int[] weaponDraws = new int[4];
    public int groupCt;
    [SerializeField]
    private Animator compMeterAnim;
    [SerializeField]
    private RectTransform lightMeterLift;
    [SerializeField]
    private RectTransform lightMeterMass;
    [SerializeField]
    private RectTransform lightMeterFp;
    [SerializeField]
    private RectTransform lightMeterNextFp;
    [SerializeField]
    private RectTransform mediumMeterLift;
    [SerializeField]
    private RectTransform mediumMeterMass;
    [SerializeField]
    private RectTransform mediumMeterFp;
    [SerializeField]
    private RectTransform mediumMeterNextFp;
    [SerializeField]
    private RectTransform heavyMeterLift;
    [SerializeField]
    private RectTransform heavyMeterMass;
    [SerializeField]
    private RectTransform heavyMeterFp;
    [SerializeField]
    private RectTransform heavyMeterNextFp;
    [SerializeField]
    private Text partCountHUDText;
    [SerializeField]
    private int movementDraw = 0;
    [SerializeField]
    private Text movementDrawText;
    [SerializeField]
    private Text[] WeaponDrawsText;
    [SerializeField]
    private int otherWeaponDraw = 0;
    [SerializeField]
    private Text WeaponDrawText;
    [SerializeField]
    private int utilityDraw = 0;
    [SerializeField]
    private Text UtilityDrawText;
    /// <summary>
    /// Thresholds of the three meter tiers. Each tier's bar covers the span from the previous
    /// threshold to its own, so the values are expected in ascending order. Lift is compared as is,
    /// mass at ten times its value and firepower as is against the same thresholds.
    /// </summary>
    [SerializeField]
    private float maxLight;
    [SerializeField]
    private float maxMedium;
    [SerializeField]
    private float maxHeavy;
    public RectTransform verifProg;
    public GameObject verificationMeter;
    /// <summary>
    /// Full heights of the three tiers' bars, read from the lift bars in Awake before every bar is
    /// collapsed to 1.
    /// </summary>
    private float startHeightL;
    private float startHeightM;
    private float startHeightH;
    /// <summary>
    /// Set by updateAnalytics so that a burst of part changes in one frame, such as a load or
    /// rotation, leads to a single CheckForViolations in the next Update.
    /// </summary>
    private bool checkForViolations;
    [SerializeField]
    private GameObject[] warnings;
    [SerializeField]
    private GameObject deleteConfirmationButton;
    // Start is called before the first frame update
    void Start()
    {
        // weaponGroups must exist before any part is grouped, and its size comes from groupCt as
        // set in the inspector.
        resetWeaponGroups();
        //delete all points that don't exist when they're supposed to
        for (int i = 0; i < 49; i++)
        {
            for (int j = 0; j < 49; j++)
            {
                for (int k = 0; k < 49; k++)
                {
                    // cubes is static and keeps its references across scene loads, so it is
                    // emptied here; otherwise stale or destroyed objects from an earlier session
                    // would block placement and shifts.
                    cubes[i, j, k] = null;
                }
            }
        }
        //network attempt
        NetworkManager.Shutdown();
        NetworkManager.Shutdown();
        // After networking is shut down, any leftover object tagged "network" is removed so the
        // garage runs on its own.
        if (GameObject.FindGameObjectWithTag("network") != null)
        {
            Destroy(GameObject.FindGameObjectWithTag("network"));
        }
        //end
    }
    /// <summary>
    /// Awake runs before Start and before any updateAnalytics call, so the lists and the meter
    /// start heights exist before the first part arrives.
    /// </summary>
    private void Awake()
    {
        garageObj = gameObject;
        partsList = new List<string>();
        partsListCt = new List<int>();
        partsThatExist = new HashSet<cubeProps>();
        // The designed height of each tier's lift bar is taken as the full height for every bar of
        // that tier, mass and firepower included.
        startHeightL = lightMeterLift.sizeDelta.y;
        startHeightM = mediumMeterLift.sizeDelta.y;
        startHeightH = heavyMeterLift.sizeDelta.y;
        // Every bar starts at height 1, the same floor the clamps in updateAnalytics use, so an
        // empty build shows a sliver rather than nothing.
        lightMeterLift.sizeDelta = new Vector2(lightMeterLift.sizeDelta.x, 1);
        lightMeterMass.sizeDelta = new Vector2(lightMeterMass.sizeDelta.x, 1);
        lightMeterFp.sizeDelta = new Vector2(lightMeterFp.sizeDelta.x, 1);
        mediumMeterLift.sizeDelta = new Vector2(mediumMeterLift.sizeDelta.x, 1);
        mediumMeterMass.sizeDelta = new Vector2(mediumMeterMass.sizeDelta.x, 1);
        mediumMeterFp.sizeDelta = new Vector2(mediumMeterFp.sizeDelta.x, 1);
        heavyMeterLift.sizeDelta = new Vector2(heavyMeterLift.sizeDelta.x, 1);
        heavyMeterMass.sizeDelta = new Vector2(heavyMeterMass.sizeDelta.x, 1);
        heavyMeterFp.sizeDelta = new Vector2(heavyMeterFp.sizeDelta.x, 1);
    }
    /// <summary>
    /// Adds (mod = 1) or removes (mod = -1) one part's share of every running total and refreshes
    /// the displays. Totals are only adjusted by difference and never recomputed from the grid, so
    /// every add must eventually be matched by a call with the opposite sign for the same part.
    /// </summary>
    public void updateAnalytics(int mod, cubeProps specimen)
    {
        //fill in chalkboard
        partCount = partCount + mod;
        partCountText.text = partCount.ToString();
        partCountHUDText.text = partCount.ToString() + "/700";
        // More than 700 parts turns the HUD counter red; CheckForViolations shows the matching
        // warning panel.
        if (partCount > 700)
        {
            partCountHUDText.color = Color.red;
        }
        else
        {
            partCountHUDText.color = Color.white;
        }
        if (mod > 0)
        {
            partsThatExist.Add(specimen);
        }
        else
        {
            partsThatExist.Remove(specimen);
        }
        totalHP = Mathf.RoundToInt(totalHP + mod * specimen.maxHp);
        totalPressure = totalPressure + mod * specimen.pressure;
        totalDraw = totalDraw + mod * specimen.pressureDraw;
        // The cast truncates toward zero for each part, so adding and later removing the same part
        // cancels exactly: firepower 7 with fpMult 1.5 adds 10 and later removes 10.
        totalFirepower += (int)(mod * specimen.firepower * fpMult);
        // Rounding to one decimal after each change keeps repeated adds and removes from building
        // up float drift in the mass total.
        totalMass = (float)System.Math.Round(totalMass + mod * specimen.mass, 1);
        if (specimen.partType.Contains(BuildPart.partTypes.lift))
        {
            totalLift = totalLift + mod * specimen.thrust;
            // Each tier bar fills over its own span. With maxLight 100 and maxMedium 300, a total
            // lift of 200 leaves the light bar full and the medium bar at (200 - 100) / (300 -
            // 100), which is half its start height. The outer clamp keeps each bar between 1 and
            // its span.
            lightMeterLift.sizeDelta = new Vector2(lightMeterLift.sizeDelta.x, Mathf.Clamp(startHeightL * Mathf.Clamp01(totalLift / maxLight), 1, maxLight));
            mediumMeterLift.sizeDelta = new Vector2(mediumMeterLift.sizeDelta.x, Mathf.Clamp(startHeightM * Mathf.Clamp01((totalLift - maxLight) / (maxMedium - maxLight)), 1, maxMedium - maxLight));
            heavyMeterLift.sizeDelta = new Vector2(heavyMeterLift.sizeDelta.x, Mathf.Clamp(startHeightH * Mathf.Clamp01((totalLift - maxMedium) / (maxHeavy - maxMedium)), 1, maxHeavy - maxMedium));
        }
        // Mass is multiplied by 10 so it shares the lift scale, matching the lift / 10 against
        // mass comparisons in CheckForViolations and CheckQuestState.
        lightMeterMass.sizeDelta = new Vector2(lightMeterMass.sizeDelta.x, Mathf.Clamp(startHeightL * Mathf.Clamp01(totalMass * 10 / maxLight), 1, maxLight));
        mediumMeterMass.sizeDelta = new Vector2(mediumMeterLift.sizeDelta.x, Mathf.Clamp(startHeightM * Mathf.Clamp01((totalMass * 10 - maxLight) / (maxMedium - maxLight)), 1, maxMedium - maxLight));
        heavyMeterMass.sizeDelta = new Vector2(heavyMeterLift.sizeDelta.x, Mathf.Clamp(startHeightH * Mathf.Clamp01((totalMass * 10 - maxMedium) / (maxHeavy - maxMedium)), 1, maxHeavy - maxMedium));
        lightMeterFp.sizeDelta = new Vector2(lightMeterMass.sizeDelta.x, Mathf.Clamp(startHeightL * Mathf.Clamp01(totalFirepower / maxLight), 1, maxLight));
        mediumMeterFp.sizeDelta = new Vector2(mediumMeterLift.sizeDelta.x, Mathf.Clamp(startHeightM * Mathf.Clamp01((totalFirepower - maxLight) / (maxMedium - maxLight)), 1, maxMedium - maxLight));
        heavyMeterFp.sizeDelta = new Vector2(heavyMeterLift.sizeDelta.x, Mathf.Clamp(startHeightH * Mathf.Clamp01((totalFirepower - maxMedium) / (maxHeavy - maxMedium)), 1, maxHeavy - maxMedium));
        // Shows firepower per ten mass units as a percentage: firepower 150 with mass 30 gives
        // 0.5, shown as 50.0 percent. With a mass of 0 the float division yields infinity or NaN
        // rather than throwing.
        firepowerText.text = ((float)totalFirepower / totalMass / 10).ToString("P1");
        if (specimen.partType.Contains(BuildPart.partTypes.propulsion))
        {
            totalPropulsion = totalPropulsion + (mod * specimen.thrust);
        }
        if (specimen.partType.Contains(BuildPart.partTypes.rudder))
        {
            totalRudd = totalRudd + (mod * specimen.thrust);
        }
        if (specimen.partType.Contains(BuildPart.partTypes.ballast))
        {
            totalBallast = totalBallast + (mod * specimen.thrust);
        }
        if (specimen.partType.Contains(BuildPart.partTypes.control))
        {
            controlStations += mod;
        }
        // Animator state 0 to 3 counts how many tier thresholds the lift has passed, using integer
        // division. With maxLight 100, lift 100 gives 99 / 100 = 0 and lift 101 gives 1, so a tier
        // counts only once lift goes past it.
        compMeterAnim.SetInteger(meterState, Mathf.Clamp((totalLift - 1) / (int)maxLight, 0, 1) + Mathf.Clamp((totalLift - 1) / (int)maxMedium, 0, 1) + Mathf.Clamp((totalLift - 1) / (int)maxHeavy, 0, 1));
        //fill in center of mass
        updateCOM(mod, specimen);
        //fill in resource drawdowns
        switch (specimen.drawType)
        {
            case BuildPart.DrawType.movement:
                movementDraw = movementDraw + mod * specimen.pressureDraw;
                break;
            case BuildPart.DrawType.weapon:
                // Groupable weapons stay out of otherWeaponDraw because UpdateChalkBoards sums
                // their draw per weapon group.
                if (!specimen.groupable)
                {
                    otherWeaponDraw = otherWeaponDraw + mod * specimen.pressureDraw;
                }
                break;
            case BuildPart.DrawType.utility:
                utilityDraw = utilityDraw + mod * specimen.pressureDraw;
                break;
        }
        //chalkboard fill in the complete list of imported parts
        if (partsList.Contains(specimen.cubeName))
        {
            // Parts with the same name share one row; hold is that row's index in both parallel
            // lists.
            int hold = partsList.IndexOf(specimen.cubeName);
            partsListCt[hold] += mod;
            if (partsListCt[hold] == 0)
            {
                // Removing by name takes the first match, which is row hold, because a name is
                // only added when it is not already listed.
                partsList.Remove(specimen.cubeName);
                partsListCt.RemoveAt(hold);
            }
        }
        else
        {
            // A name not yet listed starts its row at a count of 1.
            partsList.Add(specimen.cubeName);
            partsListCt.Add(1);
        }
        // Both text columns are rebuilt in full on each call, one line per row, so names and
        // counts stay aligned.
        partNameDisp.GetComponent<Text>().text = string.Empty;
        partCountDisp.GetComponent<Text>().text = string.Empty;
        for (int i = 0; i < partsList.Count(); i++)
        {
            partNameDisp.GetComponent<Text>().text += partsList[i] + "\n";
            partCountDisp.GetComponent<Text>().text += partsListCt[i].ToString() + "\n";
        }
        //QUEST UPDATES
        CheckQuestState();
        // Only raises the flag; the check itself runs in the next Update.
        checkForViolations = true;
        UpdateChalkBoards();
    }
    /// <summary>
    /// Shows each warning panel whose rule the current totals break. The flag is cleared first, so
    /// the check runs once per burst of updateAnalytics calls.
    /// </summary>
    private void CheckForViolations()
    {
        checkForViolations = false;
        // totalLift / 10 is integer division done before the comparison with the float mass: lift
        // 155 counts as 15, so the warning appears once mass is above 15.
        if (totalLift / 10 < totalMass)
        {
            StartCoroutine(warningFade(warnings[0]));
        }
        if (totalLift / 10 > 1.5f * totalMass)
        {
            StartCoroutine(warningFade(warnings[1]));
        }
        if (totalFirepower > 10 * totalMass)
        {
            StartCoroutine(warningFade(warnings[2]));
        }
        if (partCount > 700)
        {
            StartCoroutine(warningFade(warnings[3]));
        }
        if (totalMass > 30000)
        {
            StartCoroutine(warningFade(warnings[4]));
        }
    }
    /// <summary>
    /// Completes or uncompletes each stage of quest 0 from the current totals on every part change,
    /// so removing a part can take a stage back. Stage 95 uses &gt;=, so an empty build with zero
    /// pressure and zero draw counts it as complete.
    /// </summary>
    private void CheckQuestState()
    {
        if (totalLift / 10 > totalMass)
        {
            QuestManager.qm.CompleteStage(0, 55);
        }
        else
        {
            QuestManager.qm.UncompleteStage(0, 55);
        }
        if (totalBallast > 0)
        {
            QuestManager.qm.CompleteStage(0, 65);
        }
        else
        {
            QuestManager.qm.UncompleteStage(0, 65);
        }
        if (totalPropulsion > 0)
        {
            QuestManager.qm.CompleteStage(0, 75);
        }
        else
        {
            QuestManager.qm.UncompleteStage(0, 75);
        }
        if (totalRudd > 0)
        {
            QuestManager.qm.CompleteStage(0, 85);
        }
        else
        {
            QuestManager.qm.UncompleteStage(0, 85);
        }
        if (controlStations > 0)
        {
            QuestManager.qm.CompleteStage(0, 35);
        }
        else
        {
            QuestManager.qm.UncompleteStage(0, 35);
        }
        if (totalPressure >= totalDraw)
        {
            QuestManager.qm.CompleteStage(0, 95);
        }
        else
        {
            QuestManager.qm.UncompleteStage(0, 95);
        }
    }

    /// <summary>
    /// Weapon draw per group is recomputed from the parts in each list rather than kept as a
    /// running total, so regrouping shows up here without passing through updateAnalytics. Needs at
    /// least four groups and four entries in WeaponDrawsText.
    /// </summary>
    public void UpdateChalkBoards()
    {
        int tempResult = 0;
        int allDraw = 0;
        for (int i = 0; i < 4; i++)
        {
            foreach (GameObject part in weaponGroups[i])
            {
                cubeProps specimen = part.GetComponent<cubeProps>();
                tempResult = tempResult + specimen.pressureDraw;
            }
            weaponDraws[i] = tempResult;
            allDraw += tempResult;
            WeaponDrawsText[i].text = tempResult.ToString();
            tempResult = 0;
        }
        // The total weapon draw is the four groups plus the ungrouped weapons.
        allDraw += otherWeaponDraw;
        WeaponDrawText.text = allDraw.ToString();
        //armor
        armorDisp.GetComponent<Text>().text = totalHP.ToString();
        //cpu
        cpuDisp.GetComponent<Text>().text = ((float)totalDraw / (float)totalPressure).ToString();
        //mass
        massDisp.GetComponent<Text>().text = totalMass.ToString();
        //lift
        costDisp.GetComponent<Text>().text = (totalLift / 10).ToString();
        totalDrawText.text = totalDraw.ToString();
        totalPressureText.text = totalPressure.ToString();
        UtilityDrawText.text = utilityDraw.ToString();
        movementDrawText.text = movementDraw.ToString();
        // Integer division truncates: raw firepower 157 is shown as 15.
        rawFirepowerText.text = (totalFirepower / 10).ToString();
    }

    /// <summary>
    /// Shows w and hides it after five seconds. It is skipped when w is already showing, so a
    /// repeated violation within those seconds does not start a second timer.
    /// </summary>
    private IEnumerator warningFade(GameObject w)
    {
        if (!w.activeSelf)
        {
            w.SetActive(w);
            yield return new WaitForSeconds(5);
            w.SetActive(false);
        }
    }
    /// <summary>
    /// Keeps the center of mass as an incremental weighted mean and must run after totalMass
    /// already includes this change. Adding mass 1 at x 20 to mass 4 centered at x 10 gives 10 + 1
    /// × (20 − 10) × 1 / 5 = 12. Removing it again gives 12 − (20 − 12) × 1 / 4 = 10.
    /// </summary>
    private void updateCOM(int mod, cubeProps specimen)
    {
        // With no mass left, each marker returns to the middle of the 0..48 grid on its own axis.
        if (totalMass == 0)
        {
            XCOM.transform.position = new Vector3(24, 0, 0);
            YCOM.transform.position = new Vector3(0, 24, 0);
            ZCOM.transform.position = new Vector3(0, 0, 24);
        }
        else
        {
            // COMOffset is turned into world space by the part's rotation, so a rotated part
            // contributes its mass at the right point.
            xCOM = xCOM + (mod * (specimen.transform.position.x + specimen.transform.TransformDirection(specimen.GetComponent<cubeProps>().COMOffset).x - xCOM) * specimen.GetComponent<cubeProps>().mass) / totalMass;
            yCOM = yCOM + (mod * (specimen.transform.position.y + specimen.transform.TransformDirection(specimen.GetComponent<cubeProps>().COMOffset).y - yCOM) * specimen.GetComponent<cubeProps>().mass) / totalMass;
            zCOM = zCOM + (mod * (specimen.transform.position.z + specimen.transform.TransformDirection(specimen.GetComponent<cubeProps>().COMOffset).z - zCOM) * specimen.GetComponent<cubeProps>().mass) / totalMass;
            drawCOM();
        }
    }
    /// <summary>
    /// Previews the firepower of a part about to be placed, scaled by fpMult, as a bar height
    /// within each tier's span. Unlike the meters, these bars have no lower clamp of 1.
    /// </summary>
    public void UpdateNextFPBar(int fp)
    {
        lightMeterNextFp.sizeDelta = new Vector2(lightMeterMass.sizeDelta.x, startHeightL * Mathf.Clamp01(fp * fpMult / maxLight));
        mediumMeterNextFp.sizeDelta = new Vector2(mediumMeterLift.sizeDelta.x, startHeightM * Mathf.Clamp01(fp * fpMult / (maxMedium - maxLight)));
        heavyMeterNextFp.sizeDelta = new Vector2(heavyMeterLift.sizeDelta.x, startHeightH * Mathf.Clamp01(fp * fpMult / (maxHeavy - maxMedium)));
    }
    /// <summary>
    /// Each marker sits at 24 on its own axis and takes the center of mass on the other two; the
    /// shift methods read these marker positions to stop at the grid edge.
    /// </summary>
    private void drawCOM()
    {
        XCOM.transform.position = new Vector3(24, yCOM, zCOM);
        YCOM.transform.position = new Vector3(xCOM, 24, zCOM);
        ZCOM.transform.position = new Vector3(xCOM, yCOM, 24);
    }
    /// <summary>
    /// Zeroes every running total and returns the displays, part list, part set and bars to their
    /// empty state. dismantle calls it after handing every part to Destroy.
    /// </summary>
    public void resetAnalytics()
    {
        partCount = 0;
        totalHP = 0;
        totalPressure = 0;
        totalDraw = 0;
        totalMass = 0;
        totalLift = 0;
        totalFirepower = 0;
        totalPropulsion = 0;
        totalRudd = 0;
        totalBallast = 0;
        controlStations = 0;
        otherWeaponDraw = 0;
        movementDraw = 0;
        for (int i = 0; i < 4; i++)
        {
            weaponDraws[i] = 0;
        }
        utilityDraw = 0;
        armorDisp.GetComponent<Text>().text = totalHP.ToString();
        // With draw and pressure both 0, this float division shows NaN.
        cpuDisp.GetComponent<Text>().text = ((float)totalDraw / (float)totalPressure).ToString();
        massDisp.GetComponent<Text>().text = totalMass.ToString();
        costDisp.GetComponent<Text>().text = totalLift.ToString();
        firepowerText.text = totalFirepower.ToString("P1");
        // Center-of-mass markers go back to the grid middle on their own axes.
        XCOM.transform.position = new Vector3(24, 0, 0);
        YCOM.transform.position = new Vector3(0, 24, 0);
        ZCOM.transform.position = new Vector3(0, 0, 24);
        partsList = new List<string>();
        partsListCt = new List<int>();
        partNameDisp.GetComponent<Text>().text = string.Empty;
        partCountDisp.GetComponent<Text>().text = string.Empty;
        partCountText.text = "0";
        partCountHUDText.text = "0/700";
        partCountHUDText.color = Color.white;
        partsThatExist.Clear();
        lightMeterLift.sizeDelta = new Vector2(lightMeterLift.sizeDelta.x, 1);
        lightMeterMass.sizeDelta = new Vector2(lightMeterMass.sizeDelta.x, 1);
        lightMeterFp.sizeDelta = new Vector2(lightMeterLift.sizeDelta.x, 1);
        mediumMeterLift.sizeDelta = new Vector2(mediumMeterLift.sizeDelta.x, 1);
        mediumMeterMass.sizeDelta = new Vector2(mediumMeterMass.sizeDelta.x, 1);
        mediumMeterFp.sizeDelta = new Vector2(lightMeterLift.sizeDelta.x, 1);
        heavyMeterLift.sizeDelta = new Vector2(heavyMeterLift.sizeDelta.x, 1);
        heavyMeterMass.sizeDelta = new Vector2(heavyMeterMass.sizeDelta.x, 1);
        heavyMeterFp.sizeDelta = new Vector2(lightMeterLift.sizeDelta.x, 1);
    }
    /// <summary>
    /// Turns the whole build 180° about the vertical line through x = 24, z = 24, so a part at cell
    /// (a, y, c) ends up at (48 − a, y, 48 − c).
    /// </summary>
    public void rotateBot()
    {
        this.menus.GetComponent<menu>().clearUndoHistory();//rotation shouldn't be undoable

        // The rotated grid is built in a fresh array and swapped in at the end, so writes never
        // disturb cells still to be read from the old grid.
        GameObject[,,] hold = new GameObject[49, 49, 49];
        for (int i = 0; i < 49; i++)
        {
            for (int j = 0; j < 49; j++)
            {
                for (int k = 0; k < 49; k++)
                {
                    // Only a part's own cell passes the position test, so a multi-cell part is
                    // rotated once rather than once per cell.
                    if (cubes[48 - i, j, 48 - k] != null && new Vector3(48 - i, j, 48 - k) == cubes[48 - i, j, 48 - k].transform.position)
                    {
                        hold[i, j, k] = cubes[48 - i, j, 48 - k];
                        Transform objT = hold[i, j, k].transform;
                        // The part leaves the totals before it moves and rejoins them after, so
                        // updateCOM subtracts it at the old position and adds it at the new one.
                        updateAnalytics(-1, hold[i, j, k].GetComponent<cubeProps>());
                        objT.RotateAround(new Vector3(24f, objT.position.y, 24f), Vector3.up, 180.0f);
                        // RotateAround leaves small float errors; rounding restores the
                        // whole-number positions that every index-versus-position test depends on.
                        objT.position = new Vector3(Mathf.RoundToInt(objT.position.x), Mathf.RoundToInt(objT.position.y), Mathf.RoundToInt(objT.position.z));
                        if (hold[i, j, k].GetComponent<cubeProps>().isMulti)
                        {
                            foreach (Vector3 brother in hold[i, j, k].GetComponent<cubeProps>().brothers)
                            {
                                // Brother offsets are local, and the new rotation turns them into
                                // world offsets that locate the other cells this part fills.
                                Vector3 devoted = hold[i, j, k].transform.TransformDirection(brother);
                                hold[Mathf.RoundToInt(i + devoted.x), Mathf.RoundToInt(j + devoted.y), Mathf.RoundToInt(k + devoted.z)] = hold[i, j, k];
                            }
                        }
                        updateAnalytics(1, hold[i, j, k].GetComponent<cubeProps>());
                    }
                }
            }
        }
        cubes = hold;
        hold = null;
    }

    /// <summary>
    /// Restores the snapshot when the "l" button is pressed; called from Update.
    /// </summary>
    private void load()
    {
        if (Input.GetButtonDown("l"))
        {
            actualLoad();
        }
    }
    /// <summary>
    /// Replaces the build with the snapshot taken by save. dismantle removes everything; then each
    /// stored clone is activated, placed in the grid and counted, and a fresh inactive clone takes
    /// its place so the same snapshot can be restored again.
    /// </summary>
    private void actualLoad()
    {
        #region Dismantle
        dismantle();

        //finish dismantling
        #endregion
        //load
        for (int i = 0; i < 49; i++)
        {
            for (int j = 0; j < 49; j++)
            {
                for (int k = 0; k < 49; k++)
                {
                    // The position test destroys each current part once, at its own cell.
                    if (cubes[i, j, k] != null && new Vector3(i, j, k) == cubes[i, j, k].transform.position)
                    {
                        Destroy(cubes[i, j, k]);
                    }
                    if (savedCubes[i, j, k] != null && new Vector3(i, j, k) == savedCubes[i, j, k].transform.position)
                    {
                        updateAnalytics(1, savedCubes[i, j, k].GetComponent<cubeProps>());
                        savedCubes[i, j, k].SetActive(true);
                        cubes[i, j, k] = savedCubes[i, j, k];
                        if (cubes[i, j, k].GetComponent<cubeProps>().isMulti)
                        {
                            foreach (Vector3 brother in cubes[i, j, k].GetComponent<cubeProps>().brothers)
                            {
                                Vector3 devoted = cubes[i, j, k].transform.TransformDirection(brother);
                                // Brother cells of a restored part are cleared in the snapshot
                                // grid while the live grid points them at the restored part.
                                savedCubes[Mathf.RoundToInt(i + devoted.x), Mathf.RoundToInt(j + devoted.y), Mathf.RoundToInt(k + devoted.z)] = null;
                                cubes[Mathf.RoundToInt(i + devoted.x), Mathf.RoundToInt(j + devoted.y), Mathf.RoundToInt(k + devoted.z)] = cubes[i, j, k];
                            }
                        }
                        //backup duplication
                        cubes[i, j, k].name = cubes[i, j, k].name.Replace(" backup", string.Empty);
                        savedCubes[i, j, k] = Instantiate(cubes[i, j, k]);
                        savedCubes[i, j, k].name = cubes[i, j, k].name + " backup";
                        savedCubes[i, j, k].SetActive(false);
                        //add to orphan detection data.
                        primaryScript.GetComponent<focus>().updateOrphansAdd(cubes[i, j, k]);
                    }
                }
            }
        }
        // Undo entries from before the restore refer to destroyed parts, so the history is
        // cleared.
        this.menus.GetComponent<menu>().clearUndoHistory();
    }
    /// <summary>
    /// Takes a snapshot when the "k" button is pressed. Every earlier snapshot clone is destroyed,
    /// then each part is cloned once, at its own cell, and left inactive.
    /// </summary>
    private void save()
    {
        if (Input.GetButtonDown("k"))
        {
            for (int i = 0; i < 49; i++)
            {
                for (int j = 0; j < 49; j++)
                {
                    for (int k = 0; k < 49; k++)
                    {
                        if (savedCubes[i, j, k] != null)
                        {
                            Destroy(savedCubes[i, j, k]);
                        }
                        if (cubes[i, j, k] != null && new Vector3(i, j, k) == cubes[i, j, k].transform.position)
                        {
                            savedCubes[i, j, k] = Instantiate(cubes[i, j, k]);
                            savedCubes[i, j, k].name = cubes[i, j, k].name + " backup";
                            // new Color(r, g, b) sets alpha to 1, so the clone gets the original's
                            // RGB at full opacity.
                            savedCubes[i, j, k].GetComponent<Renderer>().material.color = new Color(cubes[i, j, k].GetComponent<Renderer>().material.color.r, cubes[i, j, k].GetComponent<Renderer>().material.color.g, cubes[i, j, k].GetComponent<Renderer>().material.color.b);
                            savedCubes[i, j, k].SetActive(false);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stores the name typed into nameSaver; hardSave uses it as the file name.
    /// </summary>
    public void nameSave()
    {
        saveName = nameSaver.GetComponent<InputField>().text;
    }

    /// <summary>
    /// Deletes &lt;persistentDataPath&gt;/&lt;selected dropdown caption&gt;.ship, then refreshes
    /// the dropdown and selects its first entry. Nothing happens when no such file exists.
    /// </summary>
    public void deleteBot()
    {
        string destination = Application.persistentDataPath + "/" + nameLoader.GetComponent<Dropdown>().captionText.text + ".ship";
        if (File.Exists(destination))
        {
            primaryScript.GetComponent<focus>().linkableBros.Clear();
            deleteConfirmationButton.SetActive(false);
            File.Delete(destination);
            nameLoader.GetComponent<loadByName>().updateDropdown();
            nameLoader.GetComponent<Dropdown>().value = 0;
            nameLoader.GetComponent<loadByName>().updateLabel();
        }
    }
    /// <summary>
    /// Writes the current build, as a saveData2 from AirshipGenerator.GarageToFile, to
    /// &lt;persistentDataPath&gt;/&lt;saveName&gt;.ship with BinaryFormatter. File.Create replaces
    /// any file of that name.
    /// </summary>
    public void hardSave()
    {
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Create(Application.persistentDataPath + "/" + saveName + ".ship");
        saveData2 data2 = AirshipGenerator.GarageToFile();
        bf.Serialize(file, data2);
        file.Close();
        nameLoader.GetComponent<loadByName>().updateDropdown(true);
    }
    /// <summary>
    /// Replaces every weapon group with a new empty list, so grouped parts lose their list
    /// membership.
    /// </summary>
    private void resetWeaponGroups()
    {
        weaponGroups = new List<GameObject>[groupCt];
        for (int i = 0; i < groupCt; i++)
        {
            weaponGroups[i] = new List<GameObject>();
        }
    }
    /// <summary>
    /// Loads the file selected in the dropdown. The file is read before dismantle runs, so a file
    /// that neither format can read throws before the current build is touched, and a missing file
    /// leaves everything as it was.
    /// </summary>
    public void hardLoad(bool verify = true)
    {
        string destination = Application.persistentDataPath + "/" + nameLoader.GetComponent<Dropdown>().captionText.text + ".ship";
        if (File.Exists(destination))
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new AirshipGenerator.SaveDataBinder();
            FileStream file = File.Open(destination, FileMode.Open);
            saveData data = null;
            saveData2 data2 = null;
            try
            {
                // The legacy format is tried first; any failure, including a failed cast, falls
                // back to saveData2.
                data = (saveData)bf.Deserialize(file);
            }
            catch
            {
                // The failed attempt has moved through the stream, so the file is reopened to read
                // from the start.
                file.Close();
                using (file = File.Open(destination, FileMode.Open))
                    data2 = (saveData2)bf.Deserialize(file);
            }
            file.Close();
            #region Dismantle
            dismantle();
            #endregion
            // The legacy format stores parallel arrays indexed per part: prefab index, position,
            // rotation quaternion and, when present, weapon group.
            if (data != null)//legacy saves
            {
                for (int i = 0; i < data.exists.Count(); i++)
                {
                    GameObject instantPart = Instantiate(primaryScript.GetComponent<focus>().obj[data.objID[i]]);
                    instantPart.GetComponent<hitpoints>().ObjID = data.objID[i];
                    instantPart.transform.position = new Vector3(data.posx[i], data.posy[i], data.posz[i]);
                    instantPart.transform.rotation = new Quaternion(data.rotx[i], data.roty[i], data.rotz[i], data.rotw[i]);
                    if (data.savedWeaponGroups != null)
                    {
                        primaryScript.GetComponent<focus>().setWeaponGroup(instantPart, data.savedWeaponGroups[i]);
                    }
                    // The part is registered at its rounded position, which is the cell its own
                    // position test matches.
                    cubes[Mathf.RoundToInt(data.posx[i]), Mathf.RoundToInt(data.posy[i]), Mathf.RoundToInt(data.posz[i])] = instantPart;
                    updateAnalytics(1, instantPart.GetComponent<cubeProps>());
                    primaryScript.GetComponent<focus>().updateOrphansAdd(instantPart);
                    instantPart = null;
                }
            }
            else if (data2 != null)//new, officially supported format
            {
                // The newer format is built into this garage by AirshipGenerator.
                AirshipGenerator.FileToHangar(data2, this);
            }
            //verify
            PostLoad(verify);
        }
        else
        {
        }
    }
    /// <summary>
    /// Finishes a load. Color backups and parts that live only in the undo log are destroyed, undo
    /// history is cleared, and the loaded name is copied into the save field so a later save goes
    /// back to the same file.
    /// </summary>
    public void PostLoad(bool verify)
    {
        foreach (GameObject specimen in undoCubes)
        {
            if (specimen.GetComponent<hitpoints>().backup.Count() > 0)
            {
                foreach (GameObject specBack in specimen.GetComponent<hitpoints>().backup)
                {
                    Destroy(specBack);
                }
            }
            specimen.GetComponent<hitpoints>().backup.Clear();
            specimen.GetComponent<hitpoints>().backupCt = -1;
            // An inactive part in the log is currently out of the build and kept only for undo or
            // redo; once the history is cleared nothing can bring it back.
            if (!specimen.activeSelf)
            {
                Destroy(specimen);
            }
        }
        this.menus.GetComponent<menu>().clearUndoHistory();
        saveName = nameLoader.GetComponent<Dropdown>().captionText.text;
        nameSaver.GetComponent<InputField>().text = nameLoader.GetComponent<Dropdown>().captionText.text;
    }
    /// <summary>
    /// Undo on "undoZ", only while at least one logged step has not yet been undone.
    /// </summary>
    private void undo()
    {
        if (Input.GetButtonDown("undoZ") && primaryScript.GetComponent<focus>().undoVal < undoCubes.Count())
        {
            actualUndo();
        }
    }
    /// <summary>
    /// Reverses the newest step not yet undone. undoVal is raised first, so with 5 entries and
    /// undoVal 0 it becomes 1 and entry 4 is reversed. Shift codes call the opposite shift with
    /// logging off, so no new entry is written.
    /// </summary>
    public void actualUndo()
    {
        primaryScript.GetComponent<focus>().undoVal++;
        int undoIndex = undoCubes.Count() - primaryScript.GetComponent<focus>().undoVal;
        // Code 0 was a placement. Undo hides the part and takes it out of its weapon group, the
        // totals, orphan tracking and every grid cell it fills, but keeps it alive for a redo.
        if (undoReason[undoIndex] == 0)//delete
        {
            RemoveFromWeaponGroup(undoCubes[undoIndex].GetComponent<cubeProps>());
            updateAnalytics(-1, undoCubes[undoIndex].GetComponent<cubeProps>());
            primaryScript.GetComponent<focus>().linkableBros.Clear();
            primaryScript.GetComponent<focus>().updateOrphansRemove(undoCubes[undoIndex]);
            undoCubes[undoIndex].SetActive(false);
            // The part's rounded position is its own cell; its brothers' cells are cleared below.
            cubes[Mathf.RoundToInt(undoCubes[undoIndex].transform.position.x), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.y), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.z)] = null;
            if (undoCubes[undoIndex].GetComponent<cubeProps>().isMulti)
            {
                foreach (Vector3 brother in undoCubes[undoIndex].GetComponent<cubeProps>().brothers)
                {
                    // TransformDirection turns each local brother offset into the world offset of
                    // another cell this part fills.
                    cubes[Mathf.RoundToInt(undoCubes[undoIndex].transform.position.x + undoCubes[undoIndex].transform.TransformDirection(brother).x), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.y + undoCubes[undoIndex].transform.TransformDirection(brother).y), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.z + undoCubes[undoIndex].transform.TransformDirection(brother).z)] = null;
                }
            }
        }
        else if (undoReason[undoIndex] == 9)//add
        {
            // Code 9 was a deletion. Undo brings the part back into the totals, orphan tracking
            // and grid without touching weapon groups, and puts it back on layer 8.
            updateAnalytics(1, undoCubes[undoIndex].GetComponent<cubeProps>());
            primaryScript.GetComponent<focus>().updateOrphansAdd(undoCubes[undoIndex]);
            undoCubes[undoIndex].SetActive(true);
            cubes[Mathf.RoundToInt(undoCubes[undoIndex].transform.position.x), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.y), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.z)] = undoCubes[undoIndex];
            if (undoCubes[undoIndex].GetComponent<cubeProps>().isMulti)
            {
                foreach (Vector3 brother in undoCubes[undoIndex].GetComponent<cubeProps>().brothers)
                {
                    cubes[Mathf.RoundToInt(undoCubes[undoIndex].transform.position.x + undoCubes[undoIndex].transform.TransformDirection(brother).x), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.y + undoCubes[undoIndex].transform.TransformDirection(brother).y), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.z + undoCubes[undoIndex].transform.TransformDirection(brother).z)] = undoCubes[undoIndex];
                }
            }
            undoCubes[undoIndex].layer = 8;
        }
        else if (undoReason[undoIndex] == 1)//add
        {
            // Code 1 is a deletion whose part also goes back into the weapon group stored in its
            // groupNum before it is counted again.
            fc.setWeaponGroup(undoCubes[undoIndex], undoCubes[undoIndex].GetComponent<cubeProps>().groupNum);
            updateAnalytics(1, undoCubes[undoIndex].GetComponent<cubeProps>());
            primaryScript.GetComponent<focus>().updateOrphansAdd(undoCubes[undoIndex]);
            undoCubes[undoIndex].SetActive(true);
            cubes[Mathf.RoundToInt(undoCubes[undoIndex].transform.position.x), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.y), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.z)] = undoCubes[undoIndex];
            if (undoCubes[undoIndex].GetComponent<cubeProps>().isMulti)
            {
                foreach (Vector3 brother in undoCubes[undoIndex].GetComponent<cubeProps>().brothers)
                {
                    cubes[Mathf.RoundToInt(undoCubes[undoIndex].transform.position.x + undoCubes[undoIndex].transform.TransformDirection(brother).x), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.y + undoCubes[undoIndex].transform.TransformDirection(brother).y), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.z + undoCubes[undoIndex].transform.TransformDirection(brother).z)] = undoCubes[undoIndex];
                }
            }
            undoCubes[undoIndex].layer = 8;
        }
        else if (undoReason[undoIndex] == 2)//swap
        {
            // Code 2 swaps the part's color with its backup at backupCt and moves the pointer back
            // one, so the backups act as a stack of earlier colors. Starting from backupCt 2, undo
            // swaps with slot 2 and leaves 1; redo moves to 2 and swaps the same slot back.
            Color tempColor = new Color(undoCubes[undoIndex].GetComponent<Renderer>().material.color.r, undoCubes[undoIndex].GetComponent<Renderer>().material.color.g, undoCubes[undoIndex].GetComponent<Renderer>().material.color.b);
            int tempIndex = undoCubes[undoIndex].GetComponent<hitpoints>().backupCt;
            undoCubes[undoIndex].GetComponent<Renderer>().material.color = new Color(undoCubes[undoIndex].GetComponent<hitpoints>().backup[tempIndex].GetComponent<Renderer>().material.color.r, undoCubes[undoIndex].GetComponent<hitpoints>().backup[tempIndex].GetComponent<Renderer>().material.color.g, undoCubes[undoIndex].GetComponent<hitpoints>().backup[tempIndex].GetComponent<Renderer>().material.color.b);
            undoCubes[undoIndex].GetComponent<hitpoints>().backup[tempIndex].GetComponent<Renderer>().material.color = tempColor;
            undoCubes[undoIndex].GetComponent<hitpoints>().backupCt -= 1;
        }
        else if (undoReason[undoIndex] == 3)//right
        {
            // Code 3 is logged by shiftL, so undo moves the build the other way.
            shiftR(false);
        }
        else if (undoReason[undoIndex] == 4)//up
        {
            shiftU(false);
        }
        else if (undoReason[undoIndex] == 5)//forward
        {
            shiftF(false);
        }
        else if (undoReason[undoIndex] == 6)//down
        {
            shiftD(false);
        }
        else if (undoReason[undoIndex] == 7)//back
        {
            shiftB(false);
        }
        else if (undoReason[undoIndex] == 8)//left
        {
            shiftL(false);
        }
        else { }
    }
    /// <summary>
    /// Redo on "redoY", only while at least one step is undone.
    /// </summary>
    private void redo()
    {
        if (Input.GetButtonDown("redoY") && primaryScript.GetComponent<focus>().undoVal > 0)
        {
            actualRedo();
        }
    }
    /// <summary>
    /// Reapplies the oldest undone step. The index is taken before undoVal is lowered, the reverse
    /// order from actualUndo, so an undo followed by a redo touches the same entry: with 5 entries
    /// and undoVal 1, entry 4 is redone and undoVal returns to 0.
    /// </summary>
    public void actualRedo()
    {
        int undoIndex = undoCubes.Count() - primaryScript.GetComponent<focus>().undoVal;
        // Redoing a placement puts the part back into its weapon group, the totals, orphan
        // tracking and every cell it fills.
        if (undoReason[undoIndex] == 0)//add
        {
            fc.setWeaponGroup(undoCubes[undoIndex], undoCubes[undoIndex].GetComponent<cubeProps>().groupNum);
            updateAnalytics(1, undoCubes[undoIndex].GetComponent<cubeProps>());
            primaryScript.GetComponent<focus>().updateOrphansAdd(undoCubes[undoIndex]);
            undoCubes[undoIndex].SetActive(true);
            cubes[Mathf.RoundToInt(undoCubes[undoIndex].transform.position.x), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.y), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.z)] = undoCubes[undoIndex];
            if (undoCubes[undoIndex].GetComponent<cubeProps>().isMulti)
            {
                foreach (Vector3 brother in undoCubes[undoIndex].GetComponent<cubeProps>().brothers)
                {
                    cubes[Mathf.RoundToInt(undoCubes[undoIndex].transform.position.x + undoCubes[undoIndex].transform.TransformDirection(brother).x), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.y + undoCubes[undoIndex].transform.TransformDirection(brother).y), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.z + undoCubes[undoIndex].transform.TransformDirection(brother).z)] = undoCubes[undoIndex];
                }
            }
            undoCubes[undoIndex].layer = 8;
        }
        else if (undoReason[undoIndex] == 9)//delete
        {
            // Codes 9 and 1 are deletions, so redo takes the part out again, including out of its
            // weapon group.
            RemoveFromWeaponGroup(undoCubes[undoIndex].GetComponent<cubeProps>());
            updateAnalytics(-1, undoCubes[undoIndex].GetComponent<cubeProps>());
            primaryScript.GetComponent<focus>().linkableBros.Clear();
            primaryScript.GetComponent<focus>().updateOrphansRemove(undoCubes[undoIndex]);
            undoCubes[undoIndex].SetActive(false);
            cubes[Mathf.RoundToInt(undoCubes[undoIndex].transform.position.x), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.y), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.z)] = null;
            if (undoCubes[undoIndex].GetComponent<cubeProps>().isMulti)
            {
                foreach (Vector3 brother in undoCubes[undoIndex].GetComponent<cubeProps>().brothers)
                {
                    cubes[Mathf.RoundToInt(undoCubes[undoIndex].transform.position.x + undoCubes[undoIndex].transform.TransformDirection(brother).x), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.y + undoCubes[undoIndex].transform.TransformDirection(brother).y), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.z + undoCubes[undoIndex].transform.TransformDirection(brother).z)] = null;
                }
            }
        }
        else if (undoReason[undoIndex] == 1)//delete
        {
            RemoveFromWeaponGroup(undoCubes[undoIndex].GetComponent<cubeProps>());
            updateAnalytics(-1, undoCubes[undoIndex].GetComponent<cubeProps>());
            primaryScript.GetComponent<focus>().linkableBros.Clear();
            primaryScript.GetComponent<focus>().updateOrphansRemove(undoCubes[undoIndex]);
            undoCubes[undoIndex].SetActive(false);
            cubes[Mathf.RoundToInt(undoCubes[undoIndex].transform.position.x), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.y), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.z)] = null;
            if (undoCubes[undoIndex].GetComponent<cubeProps>().isMulti)
            {
                foreach (Vector3 brother in undoCubes[undoIndex].GetComponent<cubeProps>().brothers)
                {
                    cubes[Mathf.RoundToInt(undoCubes[undoIndex].transform.position.x + undoCubes[undoIndex].transform.TransformDirection(brother).x), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.y + undoCubes[undoIndex].transform.TransformDirection(brother).y), Mathf.RoundToInt(undoCubes[undoIndex].transform.position.z + undoCubes[undoIndex].transform.TransformDirection(brother).z)] = null;
                }
            }
        }
        else if (undoReason[undoIndex] == 2)//swap
        {
            // The pointer moves forward before the swap, mirroring actualUndo, which swaps and
            // then moves back.
            undoCubes[undoIndex].GetComponent<hitpoints>().backupCt += 1;
            int tempIndex = undoCubes[undoIndex].GetComponent<hitpoints>().backupCt;
            Color tempColor = new Color(undoCubes[undoIndex].GetComponent<Renderer>().material.color.r, undoCubes[undoIndex].GetComponent<Renderer>().material.color.g, undoCubes[undoIndex].GetComponent<Renderer>().material.color.b);
            undoCubes[undoIndex].GetComponent<Renderer>().material.color = new Color(undoCubes[undoIndex].GetComponent<hitpoints>().backup[tempIndex].GetComponent<Renderer>().material.color.r, undoCubes[undoIndex].GetComponent<hitpoints>().backup[tempIndex].GetComponent<Renderer>().material.color.g, undoCubes[undoIndex].GetComponent<hitpoints>().backup[tempIndex].GetComponent<Renderer>().material.color.b);
            undoCubes[undoIndex].GetComponent<hitpoints>().backup[tempIndex].GetComponent<Renderer>().material.color = tempColor;
        }
        else if (undoReason[undoIndex] == 3)//right
        {
            // Redo repeats the logged shift, here shiftL for code 3, again without logging.
            shiftL(false);
        }
        else if (undoReason[undoIndex] == 4)//up
        {
            shiftD(false);
        }
        else if (undoReason[undoIndex] == 5)//forward
        {
            shiftB(false);
        }
        else if (undoReason[undoIndex] == 6)//down
        {
            shiftU(false);
        }
        else if (undoReason[undoIndex] == 7)//back
        {
            shiftF(false);
        }
        else if (undoReason[undoIndex] == 8)//left
        {
            shiftR(false);
        }
        primaryScript.GetComponent<focus>().undoVal--;
    }
    /// <summary>
    /// Takes a groupable weapon out of its group list; a groupNum of -1 means the part is in no
    /// group.
    /// </summary>
    private void RemoveFromWeaponGroup(cubeProps cp)
    {
        if (cp.groupable & cp.groupNum > -1)
        {
            weaponGroups[cp.groupNum].Remove(cp.gameObject);
        }
    }
    /// <summary>
    /// Drops the redo tail before a new logged action. When every step is undone, the whole log is
    /// emptied; otherwise only the undone entries at the end go, so 10 entries with undoVal 3 lose
    /// entries 7 to 9. Either way undoVal returns to 0.
    /// </summary>
    public void resetUndo()
    {
        if (primaryScript.GetComponent<focus>().undoVal == undoCubes.Count())
        {
            foreach (GameObject specimen in undoCubes)
            {
                if (specimen != null)
                {
                    // Each logged part's color backups are destroyed, and the pointer is reset to
                    // -1, meaning no backup.
                    if (specimen.GetComponent<hitpoints>().backup.Count() > 0)
                    {
                        foreach (GameObject specBack in specimen.GetComponent<hitpoints>().backup)
                        {
                            Destroy(specBack);
                        }
                    }
                    specimen.GetComponent<hitpoints>().backup.Clear();
                    specimen.GetComponent<hitpoints>().backupCt = -1;
                    if (!specimen.activeSelf)
                    {
                        // An inactive part is out of the build and reachable only through the log
                        // being cleared, so it is destroyed.
                        Destroy(specimen);
                    }
                }
            }
            undoCubes.Clear();
            undoReason.Clear();
            primaryScript.GetComponent<focus>().undoVal = 0;
        }
        else if (primaryScript.GetComponent<focus>().undoVal > 0)
        {
            // Log length before trimming; the removed range starts at downerCount - undoVal.
            int downerCount = undoCubes.Count();
            for (int i = 0; i < primaryScript.GetComponent<focus>().undoVal; i++)
            {
                //purge extraneous backups
                if (undoCubes[undoCubes.Count() - primaryScript.GetComponent<focus>().undoVal + i] != null)
                {
                    // Backups past backupCt belong to undone color swaps that can no longer be
                    // redone; they are cut from the list and backupCt is set to the new last
                    // index.
                    if (undoCubes[undoCubes.Count() - primaryScript.GetComponent<focus>().undoVal + i].GetComponent<hitpoints>().backup.Count() - (undoCubes[undoCubes.Count() - primaryScript.GetComponent<focus>().undoVal + i].GetComponent<hitpoints>().backupCt + 1) > 0)
                    {
                        undoCubes[undoCubes.Count() - primaryScript.GetComponent<focus>().undoVal + i].GetComponent<hitpoints>().backup.RemoveRange(undoCubes[undoCubes.Count() - primaryScript.GetComponent<focus>().undoVal + i].GetComponent<hitpoints>().backupCt + 1, undoCubes[undoCubes.Count() - primaryScript.GetComponent<focus>().undoVal + i].GetComponent<hitpoints>().backup.Count() - (undoCubes[undoCubes.Count() - primaryScript.GetComponent<focus>().undoVal + i].GetComponent<hitpoints>().backupCt + 1));
                        undoCubes[undoCubes.Count() - primaryScript.GetComponent<focus>().undoVal + i].GetComponent<hitpoints>().backupCt = undoCubes[undoCubes.Count() - primaryScript.GetComponent<focus>().undoVal + i].GetComponent<hitpoints>().backup.Count() - 1;
                    }
                }
                //remove doomed deletes
                if (undoCubes[undoCubes.Count() - primaryScript.GetComponent<focus>().undoVal + i] != null && !undoCubes[undoCubes.Count() - primaryScript.GetComponent<focus>().undoVal + i].activeSelf)
                {
                    // An undone entry whose part is inactive cannot be reached once the entry is
                    // dropped, so the part is destroyed.
                    Destroy(undoCubes[undoCubes.Count() - primaryScript.GetComponent<focus>().undoVal + i]);
                }
            }
            undoCubes.RemoveRange(downerCount - primaryScript.GetComponent<focus>().undoVal, primaryScript.GetComponent<focus>().undoVal);
            undoReason.RemoveRange(downerCount - primaryScript.GetComponent<focus>().undoVal, primaryScript.GetComponent<focus>().undoVal);
            primaryScript.GetComponent<focus>().undoVal = 0;
        }
    }
    /// <summary>
    /// Removes every part so a load or snapshot restore starts from an empty build. Each part goes
    /// through focus.instateCube with -1 before Destroy. Unity finishes Destroy after the current
    /// frame's updates, so the loop still sees each object. resetAnalytics then zeroes the totals
    /// and empties partsThatExist.
    /// </summary>
    public void dismantle()
    {
        resetWeaponGroups();
        this.menus.GetComponent<menu>().clearUndoHistory();//dismantling shouldn't be undoable
        fc.linkableBros.Clear();//bc all bodies are being destroyed

        fc.chunks.Clear();

        foreach (cubeProps cp in partsThatExist)
        {
            if (cp != null)
            {
                fc.instateCube(cp.gameObject, -1);
                Destroy(cp.gameObject);
            }
        }
        resetAnalytics();
    }
    // Update is called once per frame
    void Update()
    {
        // The violation check runs here, so any number of part changes in the previous frame
        // produce one round of warnings.
        if (checkForViolations)
        {
            CheckForViolations();
        }
        // Editing keys are ignored while a menu is toggled or while focus's menu mode includes the
        // verif flag.
        if (!focus.menuTog & (fc.mm & focus.MenuMode.verif) != focus.MenuMode.verif)
        {
            //garage system in particular
            undo();
            redo();
            save();
            load();
            //shift key positions
            if (Input.GetButtonDown("shiftL"))
            {
                resetUndo();//clear undo history
                shiftL(true);
                // Stage 45 of quest 0 advances on every shift key except down.
                QuestManager.qm.AdvanceQuest(0, 45);
            }
            if (Input.GetButtonDown("shiftD"))
            {
                resetUndo();//clear undo history
                shiftD(true);
            }
            if (Input.GetButtonDown("shiftB"))
            {
                resetUndo();//clear undo history
                shiftB(true);
                QuestManager.qm.AdvanceQuest(0, 45);
            }
            if (Input.GetButtonDown("shiftU"))
            {
                resetUndo();//clear undo history
                shiftU(true);
                QuestManager.qm.AdvanceQuest(0, 45);
            }
            if (Input.GetButtonDown("shiftF"))
            {
                resetUndo();//clear undo history
                shiftF(true);
                QuestManager.qm.AdvanceQuest(0, 45);
            }
            if (Input.GetButtonDown("shiftR"))
            {
                resetUndo();//clear undo history
                shiftR(true);
                QuestManager.qm.AdvanceQuest(0, 45);
            }
        }
    }
    /// <summary>
    /// Moves the whole build one cell toward x = 0 and returns true. It returns false and changes
    /// nothing when any part fills the x = 0 face, or when the YCOM marker, which drawCOM places at
    /// xCOM, is at x 0 or below. With log true, a null entry with code 3 is added to the undo log;
    /// undo and redo pass false.
    /// </summary>
    public bool shiftL(bool log)
    {
        for (int i = 0; i < 49; i++)
        {
            for (int j = 0; j < 49; j++)
            {
                if (cubes[0, i, j] != null || YCOM.transform.position.x <= 0) { return false; }
            }
        }
        if (!abort)
        {
            xCOM--;
            drawCOM();
            // Ascending i moves each reference into a cell the loop has already emptied, so every
            // reference moves exactly once.
            for (int i = 1; i < 49; i++)
            {
                for (int j = 0; j < 49; j++)
                {
                    for (int k = 0; k < 49; k++)
                    {
                        if (cubes[i, j, k] != null)
                        {
                            cubes[i - 1, j, k] = cubes[i, j, k];
                            cubes[i, j, k] = null;
                            // Every cell reference of a part moves, but its transform moves only
                            // at its own cell, tested against the old index before the move, so a
                            // multi-cell part moves once.
                            if (!cubes[i - 1, j, k].GetComponent<cubeProps>().isMulti || cubes[i - 1, j, k].GetComponent<cubeProps>().isMulti && new Vector3(i, j, k) == cubes[i - 1, j, k].transform.position)
                            {
                                cubes[i - 1, j, k].transform.Translate(-1, 0, 0, Space.World);
                            }
                        }
                    }
                }
            }
            // Linkable positions held by focus move along with the build.
            for (int i = 0; i < primaryScript.GetComponent<focus>().linkableBros.Count(); i++)
            {
                primaryScript.GetComponent<focus>().linkableBros[i] = new Vector3(primaryScript.GetComponent<focus>().linkableBros[i].x - 1, primaryScript.GetComponent<focus>().linkableBros[i].y, primaryScript.GetComponent<focus>().linkableBros[i].z);
            }
            // Active parts have moved with the grid; inactive parts held by the undo log move too,
            // so an undo restores them to the matching cell.
            foreach (GameObject specimen in undoCubes)
            {
                if (specimen != null && !specimen.activeSelf)
                {
                    specimen.transform.Translate(-1f, 0f, 0f, Space.World);
                }
            }
            if (log)
            {
                undoCubes.Add(null);
                undoReason.Add(3);
            }
        }
        return true;
    }
    /// <summary>
    /// Same as shiftL along y toward 0: blocked by any part in the y = 0 layer or by the ZCOM
    /// marker, which holds yCOM, being at y 0 or below; logs code 4.
    /// </summary>
    public bool shiftD(bool log)
    {
        for (int i = 0; i < 49; i++)
        {
            for (int j = 0; j < 49; j++)
            {
                if (cubes[i, 0, j] != null || ZCOM.transform.position.y <= 0) { return false; }
            }
        }
        if (!abort)
        {
            yCOM--;
            drawCOM();
            for (int i = 1; i < 49; i++)
            {
                for (int j = 0; j < 49; j++)
                {
                    for (int k = 0; k < 49; k++)
                    {
                        if (cubes[j, i, k] != null)
                        {
                            cubes[j, i - 1, k] = cubes[j, i, k];
                            cubes[j, i, k] = null;
                            if (!cubes[j, i - 1, k].GetComponent<cubeProps>().isMulti || cubes[j, i - 1, k].GetComponent<cubeProps>().isMulti && new Vector3(j, i, k) == cubes[j, i - 1, k].transform.position)
                            {
                                cubes[j, i - 1, k].transform.Translate(0, -1, 0, Space.World);
                            }
                        }
                    }
                }
            }
            for (int i = 0; i < primaryScript.GetComponent<focus>().linkableBros.Count(); i++)
            {
                primaryScript.GetComponent<focus>().linkableBros[i] = new Vector3(primaryScript.GetComponent<focus>().linkableBros[i].x, primaryScript.GetComponent<focus>().linkableBros[i].y - 1, primaryScript.GetComponent<focus>().linkableBros[i].z);
            }
            foreach (GameObject specimen in undoCubes)
            {
                if (specimen != null && !specimen.activeSelf)
                {
                    specimen.transform.Translate(0, -1, 0, Space.World);
                }
            }
            if (log)
            {
                undoCubes.Add(null);
                undoReason.Add(4);
            }
        }
        return true;
    }
    /// <summary>
    /// Same as shiftL along z toward 0: blocked by any part in the z = 0 layer or by the YCOM
    /// marker, which holds zCOM, being at z 0 or below; logs code 5.
    /// </summary>
    public bool shiftB(bool log)
    {
        for (int i = 0; i < 49; i++)
        {
            for (int j = 0; j < 49; j++)
            {
                if (cubes[i, j, 0] != null || YCOM.transform.position.z <= 0) { return false; }
            }
        }
        if (!abort)
        {
            zCOM--;
            drawCOM();
            for (int i = 1; i < 49; i++)
            {
                for (int j = 0; j < 49; j++)
                {
                    for (int k = 0; k < 49; k++)
                    {
                        if (cubes[j, k, i] != null)
                        {
                            cubes[j, k, i - 1] = cubes[j, k, i];
                            cubes[j, k, i] = null;
                            if (!cubes[j, k, i - 1].GetComponent<cubeProps>().isMulti || cubes[j, k, i - 1].GetComponent<cubeProps>().isMulti && new Vector3(j, k, i) == cubes[j, k, i - 1].transform.position)
                            {
                                cubes[j, k, i - 1].transform.Translate(0, 0, -1, Space.World);
                            }
                        }
                    }
                }
            }
            for (int i = 0; i < primaryScript.GetComponent<focus>().linkableBros.Count(); i++)
            {
                primaryScript.GetComponent<focus>().linkableBros[i] = new Vector3(primaryScript.GetComponent<focus>().linkableBros[i].x, primaryScript.GetComponent<focus>().linkableBros[i].y, primaryScript.GetComponent<focus>().linkableBros[i].z - 1);
            }
            foreach (GameObject specimen in undoCubes)
            {
                if (specimen != null && !specimen.activeSelf)
                {
                    specimen.transform.Translate(0f, 0f, -1f, Space.World);
                }
            }
            if (log)
            {
                undoCubes.Add(null);
                undoReason.Add(5);
            }
        }
        return true;
    }
    /// <summary>
    /// Moves the build up one cell: blocked by any part in the y = 48 layer or by the XCOM marker,
    /// which holds yCOM, being at y 49 or above; logs code 6.
    /// </summary>
    public bool shiftU(bool log)
    {
        for (int i = 0; i < 49; i++)
        {
            for (int j = 0; j < 49; j++)
            {
                if (cubes[i, 48, j] != null || XCOM.transform.position.y >= 49) { return false; }
            }
        }
        if (!abort)
        {
            yCOM++;
            drawCOM();
            // Descending i moves each reference into a cell the loop has already handled. Because
            // layer 48 was checked empty, i = 48 finds nothing, and index 49 is never written.
            for (int i = 48; i >= 0; i--)
            {
                for (int j = 0; j < 49; j++)
                {
                    for (int k = 0; k < 49; k++)
                    {
                        if (cubes[j, i, k] != null)
                        {
                            cubes[j, i + 1, k] = cubes[j, i, k];
                            cubes[j, i, k] = null;
                            if (!cubes[j, i + 1, k].GetComponent<cubeProps>().isMulti || cubes[j, i + 1, k].GetComponent<cubeProps>().isMulti && new Vector3(j, i, k) == cubes[j, i + 1, k].transform.position)
                            {
                                cubes[j, i + 1, k].transform.Translate(0, 1, 0, Space.World);
                            }
                        }
                    }
                }
            }
            for (int i = 0; i < primaryScript.GetComponent<focus>().linkableBros.Count(); i++)
            {
                primaryScript.GetComponent<focus>().linkableBros[i] = new Vector3(primaryScript.GetComponent<focus>().linkableBros[i].x, primaryScript.GetComponent<focus>().linkableBros[i].y + 1, primaryScript.GetComponent<focus>().linkableBros[i].z);
            }
            foreach (GameObject specimen in undoCubes)
            {
                if (specimen != null && !specimen.activeSelf)
                {
                    specimen.transform.Translate(0f, 1f, 0f, Space.World);
                }
            }
            if (log)
            {
                undoCubes.Add(null);
                undoReason.Add(6);
            }
        }
        return true;
    }
    /// <summary>
    /// Moves the build one cell toward z = 48: blocked by any part in the z = 48 layer or by the
    /// XCOM marker, which holds zCOM, being at z 49 or above; logs code 7.
    /// </summary>
    public bool shiftF(bool log)
    {
        for (int i = 0; i < 49; i++)
        {
            for (int j = 0; j < 49; j++)
            {
                if (cubes[j, i, 48] != null || XCOM.transform.position.z >= 49) { return false; }
            }
        }
        if (!abort)
        {
            zCOM++;
            drawCOM();
            // Descending order, for the same reason as in shiftU; the empty z = 48 layer keeps
            // writes inside the grid.
            for (int i = 48; i >= 0; i--)
            {
                for (int j = 0; j < 49; j++)
                {
                    for (int k = 0; k < 49; k++)
                    {
                        if (cubes[k, j, i] != null)
                        {
                            cubes[k, j, i + 1] = cubes[k, j, i];
                            cubes[k, j, i] = null;
                            if (!cubes[k, j, i + 1].GetComponent<cubeProps>().isMulti || cubes[k, j, i + 1].GetComponent<cubeProps>().isMulti && new Vector3(k, j, i) == cubes[k, j, i + 1].transform.position)
                            {
                                cubes[k, j, i + 1].transform.Translate(0, 0, 1, Space.World);
                            }
                        }
                    }
                }
            }
            for (int i = 0; i < primaryScript.GetComponent<focus>().linkableBros.Count(); i++)
            {
                primaryScript.GetComponent<focus>().linkableBros[i] = new Vector3(primaryScript.GetComponent<focus>().linkableBros[i].x, primaryScript.GetComponent<focus>().linkableBros[i].y, primaryScript.GetComponent<focus>().linkableBros[i].z + 1);
            }
            foreach (GameObject specimen in undoCubes)
            {
                if (specimen != null && !specimen.activeSelf)
                {
                    specimen.transform.Translate(0f, 0f, 1f, Space.World);
                }
            }
            if (log)
            {
                undoCubes.Add(null);
                undoReason.Add(7);
            }
        }
        return true;
    }
    /// <summary>
    /// Moves the build one cell toward x = 48: blocked by any part in the x = 48 face or by the
    /// YCOM marker, which holds xCOM, being at x 49 or above; logs code 8.
    /// </summary>
    public bool shiftR(bool log)
    {
        for (int i = 0; i < 49; i++)
        {
            for (int j = 0; j < 49; j++)
            {
                if (cubes[48, i, j] != null || YCOM.transform.position.x >= 49) { return false; }
            }
        }
        if (!abort)
        {
            xCOM++;
            drawCOM();
            // Descending order, for the same reason as in shiftU; the empty x = 48 face keeps
            // writes inside the grid.
            for (int i = 48; i >= 0; i--)
            {
                for (int j = 0; j < 49; j++)
                {
                    for (int k = 0; k < 49; k++)
                    {
                        if (cubes[i, j, k] != null)
                        {
                            cubes[i + 1, j, k] = cubes[i, j, k];
                            cubes[i, j, k] = null;
                            if (!cubes[i + 1, j, k].GetComponent<cubeProps>().isMulti || cubes[i + 1, j, k].GetComponent<cubeProps>().isMulti && new Vector3(i, j, k) == cubes[i + 1, j, k].transform.position)
                            {
                                cubes[i + 1, j, k].transform.Translate(1, 0, 0, Space.World);
                            }
                        }
                    }
                }
            }
            for (int i = 0; i < primaryScript.GetComponent<focus>().linkableBros.Count(); i++)
            {
                primaryScript.GetComponent<focus>().linkableBros[i] = new Vector3(primaryScript.GetComponent<focus>().linkableBros[i].x + 1, primaryScript.GetComponent<focus>().linkableBros[i].y, primaryScript.GetComponent<focus>().linkableBros[i].z);
            }
            foreach (GameObject specimen in undoCubes)
            {
                if (specimen != null && !specimen.activeSelf)
                {
                    specimen.transform.Translate(1f, 0f, 0f, Space.World);
                }
            }
            if (log)
            {
                undoCubes.Add(null);
                undoReason.Add(8);
            }
        }
        return true;
    }
}
