/*
 * Balloon part that adds lift, a lift-weighted centre of lift and drag to the ship on
 * initialization. When it takes damage, it takes out its old share of lift and centre of lift and
 * adds its new share back.
 */
using System.Collections.Generic;
using UnityEngine;

public class balloon : MonoBehaviour
{
	public shipPart partData;

	[SerializeField]
	float dragCoefficient;

	shipManager sm;

	float moiContribution;
	void Awake()
	{
		partData = GetComponent<shipPart>();
		GetComponent<shipPart>().initialize += initProps;
		GetComponent<shipPart>().disablePart += disableSpecial;
	}

	public void initProps()
	{
		sm = transform.parent.GetComponent<shipManager>();
		sm.sProps.liftParts.Add(this);
		sm.totalLift += partData.props.thrust;
		sm.BalCt++;
		// The centre of lift is a running weighted mean: totalLift already includes this balloon.
		// A first balloon of thrust 100 puts CoL exactly on its thrust point, and a second of
		// equal thrust moves it halfway there.
		sm.CoL += ((((transform.localPosition) + (transform.localRotation * partData.props.thrustOff)) - (sm.CoL)) * partData.props.thrust) / sm.totalLift;

		// Angular drag grows with the drag coefficient, the thrust and the horizontal (x, z)
		// distance of the thrust point from the ship's origin.
		moiContribution = (dragCoefficient * partData.props.thrust / 1500000) * (Mathf.Sqrt(Mathf.Pow(transform.localPosition.z + (transform.localRotation * partData.props.thrustOff).z, 2) + Mathf.Pow(transform.localPosition.x + (transform.localRotation * partData.props.thrustOff).x, 2)));
		sm.rb.angularDrag += moiContribution;
		sm.rb.drag += (dragCoefficient * partData.props.thrust / 320000);
	}

	public void disableSpecial()
	{
		sm.sProps.liftParts.Remove(this);
		sm.BalCt--;
	}

	public void recalcLift(float damage)
	{
		// Lift stays full down to half of max hp and then falls linearly to zero; for example, hp
		// 25 of 100 gives 0.5. prevRatio rebuilds the ratio from before the damage.
		float newRatio = Mathf.Clamp01(2 * partData.hp / partData.props.maxHp);
		float prevRatio = Mathf.Clamp01(2 * (partData.hp + damage) / partData.props.maxHp);
		//remove
		sm.totalLift -= (int)(partData.props.thrust * prevRatio);
		// This guard avoids dividing by zero when the removed lift was all the ship had.
		if (sm.totalLift > 0)
		{
			sm.CoL -= ((((transform.localPosition) + (transform.localRotation * partData.props.thrustOff)) - (sm.CoL)) * partData.props.thrust * prevRatio) / sm.totalLift;
		}
		else
		{
			sm.CoL = Vector3.zero;
		}

		//add back
		sm.totalLift += (int)(partData.props.thrust * newRatio);
		if (sm.totalLift > 0)
		{
			sm.CoL += ((((transform.localPosition) + (transform.localRotation * partData.props.thrustOff)) - (sm.CoL)) * partData.props.thrust * newRatio) / sm.totalLift;
		}
		else
		{
			sm.CoL = Vector3.zero;
		}
		sm.CheckIfDisabled();
	}
}
