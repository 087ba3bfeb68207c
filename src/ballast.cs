/*
 * Ballast part that registers a pressure draw and adds its lift to the ship's ballast thrust when
 * the part initializes, and takes both back when the part is disabled. initProps must run first,
 * since it sets the ship reference.
 */
using System.Collections.Generic;
using UnityEngine;

public class ballast : MonoBehaviour
{
	public shipPart partData;
	[SerializeField]
	int pressureDraw;
    public int lift;
    shipManager ship;

    void Awake()
    {
        partData = GetComponent<shipPart>();
		GetComponent<shipPart>().initialize += initProps;
		GetComponent<shipPart>().disablePart += disableSpecial;
    }


	int GetPressureDraw()
	{
		// The draw applies only while uLift is nonzero; with pressureDraw 5, it returns 5 during
		// vertical input and 0 otherwise.
		return pressureDraw * ((ship.uLift == 0) ? 0 : 1);
	}
    public void initProps()
    {
        ship = transform.root.GetComponent<shipManager>();

		ship.SubscribeDraw(GetPressureDraw);
        ship.sProps.uThrustParts.Add(this);
        ship.sProps.ballastThrust += lift;
        
    }
    public void disableSpecial()
    {
		ship.UnsubscribeDraw(GetPressureDraw);
        ship.sProps.uThrustParts.Remove(this);
        ship.sProps.ballastThrust -= lift;
    }
}
