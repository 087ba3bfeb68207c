/*
 * A networked tool rack. Activating it returns the player's matching active tool when there is
 * room; otherwise it hands one out if any remain. toolCount is a SyncVar whose hook, removeHammer,
 * stores the count and shows that many hammers objects. Capacity is the toolCount present at
 * Awake. Non-server instances update locally before sending the increment or decrement command.
 */
using UnityEngine;
using UnityEngine.Networking;

public class toolCabinent : Activatable
{
    public GameObject toolCarried;
    toolBase toolStats;
	public GameObject[] hammers;
	public string toolName;
	[SyncVar(hook = "removeHammer")] public int toolCount;
    int maxTools; 

    public override void Awake()
    {
        base.Awake();
        toolStats = toolCarried.GetComponent<toolBase>();
        // The serialized starting count becomes the capacity, so the rack starts full.
        maxTools = toolCount;
    }

    public override void Activate (GameObject activator)
	{
		GameObject player = activator.transform.parent.gameObject;
        // Returning is checked first, so a player holding the matching tool returns it whenever
        // there is room.
        if (toolCount < maxTools && player.GetComponent<playercontrol>().activeTool != null && player.GetComponent<playercontrol>().activeTool.toolID == toolStats.toolID)
        {
            player.GetComponent<playerInventory>().DropActiveTool();
            if (!isServer) {
               removeHammer(toolCount + 1);
            }
            player.GetComponent<commands>().CmdIncrementToolCount(gameObject);
        }
        else if (toolCount > 0 && player.GetComponent<playerInventory>().pickUpTool(toolCarried))
        {
			if (!isServer) {
              removeHammer(toolCount - 1);
			}
            player.GetComponent<commands>().CmdDecrementToolCount(gameObject);
		}
	}

    public override string GetNote ()
	{
        if (toolCount < maxTools && playercontrol.localPC.GetComponent<playercontrol>().activeTool != null && playercontrol.localPC.GetComponent<playercontrol>().activeTool.toolID == toolStats.toolID)
        {
            return "Return Tool";
        }
        else if (toolCount <= 0)
        {
            return "Empty";
        } else
        {
            return "E: Take " + toolName + ": " + toolCount;
        }

	}


	public void removeHammer(int hCt)
	{
        toolCount = hCt;
        // The loop runs to maxTools, so hammers needs at least that many entries; a count above
        // maxTools shows them all.
        for (int i = 0; i < maxTools; i++)
        {
            if (i < hCt)
            {
                hammers[i].SetActive(true);
            } else
            {
                hammers[i].SetActive(false);
            }
        }
	}

}
