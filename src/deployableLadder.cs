/*
 * Ladder whose rungs slide each frame toward a retracted or a deployed local height. Players
 * toggle deployment through a state command, and descent pauses while a short ray below
 * raycastPoint hits something.
 */
using UnityEngine;

public class deployableLadder : Activatable
{
	public bool isActive;
	public GameObject[] rungs;
	[SerializeField]
	Transform raycastPoint;
	public float upPos = -0.05f;
	public float downPos = -1.3f;


	void Update()
	{
		if (!isActive)
		{
			// Every rung moves by the distance measured on rungs[0], at a speed equal to that
			// distance. So with 1.25 left the rungs move 1.25 units per second, easing in until
			// they are within 0.05.
			float diffX = rungs[0] == null ? 0 : upPos - rungs[0].transform.localPosition.y;

			if (Mathf.Abs(diffX) > 0.05f)
			{
				foreach (GameObject rung in rungs)
				{
					if (rung != null)
					{
						rung.transform.Translate(new Vector3(0, diffX * Time.deltaTime, 0), Space.Self);
					}
				}
			}
		}
		else
		{
			float diffX = rungs[0] == null ? 0 : downPos - rungs[0].transform.localPosition.y;
			if (Mathf.Abs(diffX) > 0.05f)
			{
				// The ray is 0.5 units long, points down the ladder's local axis, uses a layer
				// mask and ignores triggers.
				if (!Physics.Raycast(new Ray(raycastPoint.position, -transform.up), 0.5f, 1048833, QueryTriggerInteraction.Ignore))
				{

					foreach (GameObject rung in rungs)
					{
						// Both loops skip destroyed rungs; with rungs[0] gone there is nothing to
						// measure the travel by, and the rungs stay where they are.
						if (rung != null)
						{
							rung.transform.Translate(new Vector3(0, diffX * Time.deltaTime, 0), Space.Self);
						}
					}
				}
			}
		}
	}

	public override string GetNote()
	{
		if (isActive == false)
		{
			return "Deploy";
		}
		else
		{
			return "Retract";
		}
	}

	public override void Activate(GameObject activator)
	{
		if (isActive == false)
		{
			activator.transform.parent.gameObject.GetComponent<commands>().CmdSendActiveState(gameObject, true, false);
			isActive = true;
		}
		else if (isActive == true)
		{
			activator.transform.parent.gameObject.GetComponent<commands>().CmdSendActiveState(gameObject, false, false);
			isActive = false;
		}
	}
}
