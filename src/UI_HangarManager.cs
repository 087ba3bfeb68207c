/*
 * Shows an animated tooltip for the part passed to UpdateToolTips, which only stores the part and
 * sets flags. Each frame, Update drives the animator's blend value t. While a part is open, t
 * ramps up; after a new part arrives, t first ramps down. Once t reaches zero, PopulateToolTip
 * fills the text fields for that part. The static HangarHUD reference is set in Awake, and g is
 * resolved in Start, which must happen before any tooltip is populated.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_HangarManager : MonoBehaviour
{
    public static UI_HangarManager HangarHUD;
    public Animator a;
    garage g;

    int TipTypeHash;
    int MoreInfoHash;
    int CycleTipsHash;

    public Text partName;
    public Text e0, e0l, e1, e1l, e2, e2l, e3, e3l;

    bool newPart = false, open = false, reset = false;

    /// <summary>
    /// Indexed by cubeProps.ttType, so only types 0 to 3 are valid; it gives the number of extra
    /// rows the animator reveals.
    /// </summary>
    int[] toolTipBoxesRequired = new int[]
    {
        0,
        1,
        1,
        3
    };

    GameObject currentPart;

    private void Awake()
    {
        HangarHUD = this;
        TipTypeHash = Animator.StringToHash("TipType");
        CycleTipsHash = Animator.StringToHash("Blend");
    }

    private void Start()
    {
        g = garage.garageObj.GetComponent<garage>();
    }

    public void UpdateToolTips(GameObject part)
    {
        if (part != null && part.GetComponent<cubeProps>())
        {
            // reset forces a full close first, so the old text is swapped out only while the
            // tooltip is hidden.
            open = true;
            reset = true;
            newPart = true;
        }
        else
        {
            open = false;
        }

        currentPart = part;
    }

    public void PopulateToolTip(GameObject part)
    {
        if (part == null)
            return;
        
        cubeProps props = part.GetComponent<cubeProps>();
        if (props == null)
            return;

        a.SetInteger(TipTypeHash, toolTipBoxesRequired[props.ttType]);
        
        // The cases chain by goto: 3 falls into 1, and 1 and 2 fall into 0, so every type ends by
        // writing the name and mass.
        switch (props.ttType)
        {
            case 0:
                partName.text = props.name;
                e0.text = props.mass.ToString();
                e0l.text = "Mass";
                break;
            case 1:
                if (g.totalPressure > 0)
                {
                    // P1 formats as a percentage: a draw of 30 against a total of 120 gives
                    // "25.0%".
                    e1.text = ((float)props.pressureDraw / g.totalPressure).ToString("P1");
                }
                else
                {
                    e1.text = "Infinity";
                }
                e1l.text = "% Pressure Draw";
                goto case 0;
            case 2:
                e1.text = ((float)props.pressure / g.totalPressure).ToString("P1");
                e1l.text = "% Max Pressure";
                goto case 0;
            case 3:
                e2l.text = "Weapon Group";
                e3l.text = "Group % Pressure Draw";
                e2.text = props.groupNum.ToString();
                int totalGroupPressure = 0;
                foreach (cubeProps c in g.partsThatExist)
                {
                    // Adds the draw of each groupable part sharing this group number, including
                    // the selected part itself.
                    if (c.groupable & c.groupNum == props.groupNum)
                        totalGroupPressure += c.pressureDraw;
                }
                e3.text = ((float)totalGroupPressure / g.totalPressure).ToString("P1");
                // Overwrites the raw number so the group shows 1-based, so group 0 displays as
                // "1".
                e2.text = (props.groupNum + 1).ToString();
                goto case 1;
        }
    }

    public float speed;
    float t = 0;
    void Update()
    {
        if (open && !reset)
        {
            // Opening runs at half the closing rate: with speed 2, t rises 1 per second but falls
            // 2 per second.
            t += Time.deltaTime * speed / 2;
        }
        else
        {
            t -= Time.deltaTime * speed;
            if (t <= 0)
            {
                //Fully closed
                reset = false;
                if (newPart)
                {
                    newPart = false;
                    //Populate
                    PopulateToolTip(currentPart);
                }
            }
        }
        // The lower bound of -0.25 lets t sit slightly past closed, so reopening starts after a
        // short delay.
        t = Mathf.Clamp(t, -0.25f, 1);
        a.SetFloat(CycleTipsHash, t);
    }
}
