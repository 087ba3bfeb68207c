/*
 * Smoke screen part that counts itself toward the ship's smoke screens and joins the cannon list
 * for its group. Each frame, it copies the part's active flag to the ship and keeps its fluid
 * pointing straight up.
 */
using UnityEngine;

public class SmokeScreen : MonoBehaviour
{
	[SerializeField]
	private shipPart sp;//ship propertyt of the part
	[SerializeField]
	private Transform fluid;
	shipManager sm;

	void Awake()
	{
		GetComponent<shipPart>().initialize += initProps;
		GetComponent<shipPart>().disablePart += disableSpecial;
	}
	void initProps()
	{

		sm = transform.root.GetComponent<shipManager>();
		sm.smokeScreenCount++;
		// groupNum 0 to 3 maps to the port, starboard, forward and aft lists, and any other value
		// joins no list; disableSpecial removes the part by the same mapping.
		if (sp.groupNum == 0)
		{
			sm.sProps.portsideCannons.Add(sp);
		}
		else
		{
			if (sp.groupNum == 1)
			{
				sm.sProps.starboardCannons.Add(sp);
			}
			else
			{
				if (sp.groupNum == 2)
				{
					sm.sProps.forwardCannons.Add(sp);
				}
				else
				{
					if (sp.groupNum == 3)
					{
						sm.sProps.aftCannons.Add(sp);
					}
				}

			}
		}
	}

	public void disableSpecial()
	{
		sm.smokeScreenCount--;
		if (sp.groupNum == 0)
		{
			sm.sProps.portsideCannons.Remove(sp);
		}
		else
		{
			if (sp.groupNum == 1)
			{
				sm.sProps.starboardCannons.Remove(sp);
			}
			else
			{
				if (sp.groupNum == 2)
				{
					sm.sProps.forwardCannons.Remove(sp);
				}
				else
				{
					if (sp.groupNum == 3)
					{
						sm.sProps.aftCannons.Remove(sp);
					}
				}

			}
		}

	}

	void Update()
	{
		// With several smoke screens, the last one updated in a frame sets the ship's flag.
		sm.smokeScreen = sp.active;
		fluid.transform.up = Vector3.up;
	}



}
