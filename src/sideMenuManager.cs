/*
 * Slides this menu vertically so the chosen side menu lines up with its origin. Start sizes every
 * side menu to 90% of screen height and places each at its spacing, storing the negated height as
 * a slot. CycleIndex picks the slot, and Update eases toward it each frame.
 */
using UnityEngine;

public class sideMenuManager : MonoBehaviour
{
    public RectTransform canvas;

    public static sideMenuManager smm;

    RectTransform rect;

    int _activeMenu;

    public RectTransform indexMenu;

    public RectTransform[] sideMenus;

    public int[] spacings;

    Vector2[] slotPos;

    public float speed = 1f;

    float timer = 0f;

    int activeMenu
    {
        get
        {
            return _activeMenu;
        }
        set
        {
            _activeMenu = value;
        }
    }
    
    // Use this for initialization
    void Start()
    {
        smm = this;

        rect = GetComponent<RectTransform>();

        // Dividing by the canvas scale converts screen pixels into canvas units.
        sideMenus[0].sizeDelta = new Vector3(sideMenus[0].sizeDelta.x, Screen.height * 0.9f / canvas.localScale.y);

        slotPos = new Vector2[sideMenus.Length];
        for (int i = 0; i < sideMenus.Length; i++)
        {
            sideMenus[i].sizeDelta = new Vector3(sideMenus[i].sizeDelta.x, sideMenus[0].sizeDelta.y);
            // spacings needs at least as many entries as sideMenus.
            sideMenus[i].anchoredPosition = new Vector2(sideMenus[i].anchoredPosition.x, spacings[i] * Screen.height / canvas.localScale.y);

            slotPos[i] = new Vector2(sideMenus[i].anchoredPosition.x, -sideMenus[i].anchoredPosition.y);
        }
    }

    public void CycleIndex(int ind)
    {
        // ind must be a valid index into slotPos, or Update will throw.
        activeMenu = ind;
    }

    // Update is called once per frame
    void Update()
    {
        timer += Time.deltaTime;
        // Each frame closes deltaTime*speed of the remaining gap; a gap of 100 with deltaTime 0.02
        // moves 2 units.
        rect.anchoredPosition = new Vector2(0, rect.anchoredPosition.y + (-rect.anchoredPosition.y + slotPos[activeMenu].y) * Time.deltaTime * speed);
    }
}
