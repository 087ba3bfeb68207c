using UnityEngine;

/// <summary>
/// The player's scrap and its three tool slots. The held tool sits in the first-person right hand
/// (animationManager.rightHand) and is playercontrol.activeTool; keys 1-3 pick a slot.
/// </summary>
public class playerInventory : MonoBehaviour
{
    public float maxScrap = 20;
    private float _scrap;
    public toolBase[] tools = new toolBase[3];
    private int activeSlot = -1;
    private playercontrol pc;

    public float scrap
    {
        get { return _scrap; }
        set
        {
            _scrap = value;
            if (gameObject == playercontrol.localPC)
            {
                UI_HUDManager.HUDCanvas.scrapUI.GetComponent<UI_playerScrap>().updateBar();
            }
        }
    }

    void Awake()
    {
        pc = GetComponent<playercontrol>();
    }

    void Update()
    {
        // While at a helm or turret the number keys belong to it.
        if (gameObject != playercontrol.localPC || pc.movementOverride)
        {
            return;
        }
        for (int i = 0; i < tools.Length; i++)
        {
            if (Input.GetKeyDown(KeyCode.Alpha1 + i))
            {
                setActiveTool(i == activeSlot ? -1 : i);
            }
        }
    }

    /// <summary>
    /// Takes a copy of the tool into a free slot and holds it; false when every slot is full.
    /// </summary>
    public bool pickUpTool(GameObject toolPrefab)
    {
        int slot = System.Array.IndexOf(tools, null);
        if (slot < 0)
        {
            return false;
        }
        GameObject tool = Instantiate(toolPrefab);
        tool.SetActive(false);
        tools[slot] = tool.GetComponent<toolBase>();
        if (gameObject == playercontrol.localPC)
        {
            UI_HUDManager.HUDCanvas.FillToolSlot(slot, tools[slot].toolID);
        }
        setActiveTool(slot);
        return true;
    }

    public void DropActiveTool()
    {
        if (activeSlot < 0)
        {
            return;
        }
        int slot = activeSlot;
        setActiveTool(-1);
        ClearSlot(slot);
    }

    /// <summary>
    /// Holds the tool in that slot; -1 (or an empty slot) holsters.
    /// </summary>
    public void setActiveTool(int slot)
    {
        if (pc.activeTool != null)
        {
            pc.activeTool.gameObject.SetActive(false);
        }
        activeSlot = slot >= 0 && slot < tools.Length && tools[slot] != null ? slot : -1;
        pc.activeTool = activeSlot < 0 ? null : tools[activeSlot];
        animationManager am = GetComponentInChildren<animationManager>(true);
        if (pc.activeTool != null && am != null)
        {
            Transform t = pc.activeTool.transform;
            t.parent = am.rightHand.transform;
            t.localPosition = pc.activeTool.heldPosition;
            t.localRotation = Quaternion.Euler(pc.activeTool.heldRotation);
            pc.activeTool.gameObject.SetActive(true);
            am.animateEquip();
        }
        if (pc.TPSkele != null)
        {
            pc.TPSkele.GetComponent<thirdPersonAnimationManager>().ShowTool(pc.activeTool != null ? pc.activeTool.toolID : -1);
        }
        if (gameObject == playercontrol.localPC)
        {
            UI_HUDManager.HUDCanvas.SetActiveSlot(activeSlot);
        }
    }

    public void dropAll()
    {
        setActiveTool(-1);
        for (int i = 0; i < tools.Length; i++)
        {
            ClearSlot(i);
        }
    }

    void ClearSlot(int slot)
    {
        if (tools[slot] != null)
        {
            Destroy(tools[slot].gameObject);
            tools[slot] = null;
        }
        if (gameObject == playercontrol.localPC)
        {
            UI_HUDManager.HUDCanvas.FillToolSlot(slot, -1);
        }
    }
}
