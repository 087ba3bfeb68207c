/*
 * Holds up to 120 scrap, which a player deposits with Activate and withdraws with
 * ActivateAbortion. scrapCount is a SyncVar whose hook, removeScrap, stores the value and also
 * updates the visible boxes and bottom plate. A non-server instance applies the new count locally
 * first, then sends CmdDecrementScrap with the amount taken from the box, which is negative for a
 * deposit. Each transfer requires open to be true and then clears it.
 */
using UnityEngine;
using UnityEngine.Networking;

public class scrapBox : Activatable {


	/// <summary>
	/// Activate's clamp keeps this between 0 and 120.
	/// </summary>
	[SyncVar(hook = "removeScrap")] public float scrapCount = 0;                  

	/// <summary>
	/// Cleared after every transfer; nothing in this class sets it back to true.
	/// </summary>
	public bool open;
	[SerializeField] private Transform[] boxes;
    [SerializeField] private Transform bottom;



	public override void Activate (GameObject activator)
	{
		GameObject player = activator.transform.parent.gameObject;
		if (scrapCount < 120 && open) {

            // Moves the player's scrap, capped at the free space. For example, with 100 in the box
            // and 35 held, 20 is moved.
            float scrapDif = Mathf.Clamp (player.GetComponent<playerInventory>().scrap, 0, (120 - scrapCount));
            // Only non-server instances update the count here before the command is sent.
            if (!isServer)
            {
                removeScrap(scrapCount + scrapDif);
            }
            open = false;
            player.GetComponent<playerInventory>().scrap -= scrapDif;
            player.GetComponent<commands>().CmdDecrementScrap(gameObject, -scrapDif);
		}

	}

    public override void ActivateAbortion(GameObject activator)
    {
        GameObject player = activator.transform.parent.gameObject;
        if (scrapCount > 0  && open)
        {

            // Takes the box content, capped at the player's free capacity. For example, with 50 in
            // the box and the player at 90 of 100, 10 is moved.
            float scrapDif = Mathf.Clamp(scrapCount, 0, (player.GetComponent<playerInventory>().maxScrap - player.GetComponent<playerInventory>().scrap));
            if (!isServer) {
                removeScrap(scrapCount - scrapDif);
            }

            open = false;
            player.GetComponent<playerInventory>().scrap += scrapDif;
            player.GetComponent<commands>().CmdDecrementScrap(gameObject, scrapDif);

        }

    }

    public override string GetNote ()
	{
		// Empty is checked first, so an empty box shows "Empty" even when the player's inventory
		// is full.
		if (scrapCount <= 0) {
			return "Empty";
		} else if(playercontrol.localPC.GetComponent<playerInventory>().scrap >= playercontrol.localPC.GetComponent<playerInventory>().maxScrap) {
			return "Inventory Full";
		} else {
			return "E: Refill Scrap: " + scrapCount.ToString("F1");
		}

	}


	public void removeScrap(float newScrap)
	{
        scrapCount = newScrap;
        // Integer division buckets the rounded count as follows: 0–8 gives 0, 9–28 gives 1, 29–48
        // gives 2, 49–68 gives 3, 69–88 gives 4, 89–108 gives 5, and 109–120 gives 6. A result
        // outside 0–6 hits default and leaves the visuals unchanged.
        switch((Mathf.RoundToInt(scrapCount) + 11) / 20)
        {

            // Cases 0–3 set the bottom at -0.624 and show that many boxes, so case 0 shows none;
            // cases 4–6 set it at -0.334 and show one to three boxes. boxes must hold at least
            // three entries.
            case 0: {
                    for (int i = 0; i < 3; i++)
                    {
                        bottom.transform.localPosition = (Vector3.up * -0.624f);
                        boxes[i].gameObject.SetActive(i < 0);
                    }
                    break;
                }
            case 1:
                {
                    for (int i = 0; i < 3; i++)
                    {
                        bottom.transform.localPosition = (Vector3.up * -0.624f);
                        boxes[i].gameObject.SetActive(i < 1);
                    }
                    break;
                }
            case 2:
                {
                    for (int i = 0; i < 3; i++)
                    {
                        bottom.transform.localPosition = (Vector3.up * -0.624f);
                        boxes[i].gameObject.SetActive(i < 2);
                    }
                    break;
                }
            case 3:
                {

                    for (int i = 0; i < 3; i++)
                    {
                        bottom.transform.localPosition = (Vector3.up * -0.624f);
                        boxes[i].gameObject.SetActive(i < 3);
                    }
                    break;
                }

            case 4:
                {
                    for (int i = 0; i < 3; i++)
                    {
                        bottom.transform.localPosition = (Vector3.up * -0.334f);
                        boxes[i].gameObject.SetActive(i < 1);
                    }
                    break;
                }
            case 5:
                {
                    for (int i = 0; i < 3; i++)
                    {
                        bottom.transform.localPosition = (Vector3.up * -0.334f);
                        boxes[i].gameObject.SetActive(i < 2);
                    }
                    break;
                }
            case 6:
                {

                    for (int i = 0; i < 3; i++)
                    {
                        bottom.transform.localPosition = (Vector3.up * -0.334f);
                        boxes[i].gameObject.SetActive(i < 3);
                    }
                    break;
                }

            default:
                {
                    break;
                }
        }
	}
}
