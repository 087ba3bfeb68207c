/*
 * Engine part that adds its pressure capacity to the ship on initialization and scales that
 * capacity with damage. Its exhaust particle emission follows how much of the capacity is
 * requested. When disabled, it detaches its smoke and exhaust systems from the part, and it stops
 * the ship's engine sound once no engines remain.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class engine : MonoBehaviour
{
    public shipPart partData;
	[SerializeField]
	private ParticleSystem smps;
    public ParticleSystem ps;
	public ParticleSystem.EmissionModule psEmits;
    shipManager ship;

    void Awake()
    {
        GetComponent<shipPart>().initialize += initProps;
		GetComponent<shipPart>().disablePart += disableSpecial;
	}

    void Start()
    {
        
    }

    public void initProps()
    {
        ship = transform.root.GetComponent<shipManager>();
		// EmissionModule is a handle onto ps, so writing to psEmits changes ps's emission.
		psEmits = ps.emission;

		gameObject.transform.parent.GetComponent<shipProps>().engines.Add(this);
		gameObject.transform.parent.GetComponent<shipManager>().pressureMax += gameObject.GetComponent<shipPart>().props.pressure;
    }

	public void disableSpecial()
	{
		ship.sProps.engines.Remove(this);
		smps.transform.localPosition = partData.props.COMOff;
		smps.transform.parent = null;
		ps.transform.parent = null;
		// The smoke is detached from the part, so it is destroyed on its own after 35 seconds.
		Destroy(smps.gameObject, 35f);
		ps.gameObject.SetActive(true);
		psEmits.rateOverTimeMultiplier = 0;
		smps.Play();
		if (ship.sProps.engines.Count <= 0)
		{
			ship.engineHuff.Stop();
		} 

	}

	public void damageEngine(float damage)
	{
		// Capacity stays full down to half of max hp. For example, with maxHp 100 and pressure 50,
		// hp dropping from 60 to 40 takes pressureMax down by 10.
		float newRatio = Mathf.Clamp01(2 * partData.hp / partData.props.maxHp);
		float prevRatio = Mathf.Clamp01(2 * (partData.hp + damage) / partData.props.maxHp);
		ship.pressureMax -= (int)(partData.props.pressure * prevRatio);
		ship.pressureMax += (int)(partData.props.pressure * newRatio);
		ship.CheckIfDisabled();
	}

	void Update()
	{
		if (ship != null)
		{
			// Emission runs from 1.5 at zero demand to 15 when demand equals capacity.
			psEmits.rateOverTimeMultiplier = ((13.5f * ship.pressureReq) / ship.pressureMax) + 1.5f;
		}
		else
		{
			Debug.Log("null ship");
		}
	}

	public void DropSmokeScreen()
	{
		smps.transform.parent = null;
		smps.transform.position = ps.transform.position;
		// The coroutine is started on the ship's component, so it is not tied to this engine's
		// object.
		ship.StartCoroutine(DisableCollider());
		smps.Play();
	}

	IEnumerator DisableCollider()
	{
		smps.GetComponent<SphereCollider>().enabled = true;
		yield return new WaitForSeconds(25);
		smps.GetComponent<SphereCollider>().enabled = false;
	}
}
