/*
 * Puts a player touching the trigger into ladder mode, first attaching them to this ship root as
 * their platform if they are not on it.
 */
using UnityEngine;

public class ladder : MonoBehaviour
{
	void OnTriggerStay(Collider col)
	{
		if (col != null && col.GetComponent<playercontrol>() != null)
		{
			playercontrol pc = col.GetComponent<playercontrol>();
			if (col.transform.root.gameObject == playercontrol.localPC.gameObject && pc.activePlatform != null && pc.activePlatform.gameObject == transform.root.gameObject)
			{
				pc.lastLadder = gameObject;
				pc.ladderMode = true;
			}
			else
			{
				pc.activeLocalPlatformPoint = transform.root.InverseTransformPoint(col.transform.position);
				pc.activePlatform = transform.root;
				pc.lastLadder = gameObject;
				pc.newPlat = true;
				pc.ladderMode = true;
			}
		}
	}

	void OnTriggerExit(Collider col)
	{
		// Only a collider named localPC leaves ladder mode here.
		if (col.gameObject.GetComponent<playercontrol>() != null && col.name == "localPC")
		{
			col.gameObject.GetComponent<playercontrol>().ladderMode = false;
		}
	}
}
