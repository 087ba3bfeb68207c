using UnityEngine;
using UnityEngine.Networking;

public class Ram : NetworkBehaviour
{
	public float speedThreshold, damageMultiplier, reflectionMultiplier, cooldown, armorPenetration = 100;
	public ParticleSystem ps;
	public AudioSource aud;
	shipManager sm;
	Rigidbody rb;
	public float speedInDamage;

	void Start()
	{
		sm = transform.root.GetComponent<shipManager>();
		rb = transform.root.GetComponent<Rigidbody>();
	}

	void dealDamage(GameObject target)
	{
		shipPart sp = target.GetComponent<shipPart>();
		// Armor penetration cancels up to the part's full damage reduction; e.g. 300 speed damage,
		// reduction 50, penetration 100 gives 300, capped at 1500.
		float damage = Mathf.Clamp(speedInDamage - sp.props.damageReduction + Mathf.Clamp(armorPenetration, 0, sp.props.damageReduction), 0, 1500);
		// The pilot's machine, a host's too (a dedicated server has no local player).
		if (playercontrol.localPC != null)
		{
			// Recoil on the ram is limited to the target's remaining hp, then scaled by
			// reflectionMultiplier; it goes first, as a host's command lowers that hp at once.
			playercontrol.localPC.GetComponent<commands>().CmdDamagePart(gameObject, Mathf.Clamp(damage, 0, sp.hp) * reflectionMultiplier);
			playercontrol.localPC.GetComponent<commands>().CmdDamagePart(target, damage);
		}
	}
	void OnTriggerEnter(Collider col)
	{
		Vector3 speed = transform.InverseTransformDirection(rb.velocity);
		Rigidbody otherRB = col.transform.root.GetComponent<Rigidbody>();
		if (otherRB != null)
		{
			speed = speed - transform.InverseTransformDirection(otherRB.velocity);
		}
		// Only closing speed along the ram's local y beyond speedThreshold counts, scaled by this
		// ship's mass.
		speedInDamage = damageMultiplier * (speed.y - speedThreshold) * rb.mass;
		if (speedInDamage > 1f & sm.rammingCD <= 0 & !col.isTrigger)
		{
			//cooldown calc
			aud.Play();
			ps.Play();
			cooldown = 1;
			// Only the pilot's client applies cooldown and sends damage, so one impact is not
			// reported by every client.
			if (sm.pilot == playercontrol.localPC)
			{
				sm.rammingCD = cooldown;
				if (col.GetComponent<shipPart>() != null)
				{
					dealDamage(col.gameObject);
				}
				else
				{
					if (col.GetComponent<subPart>() != null)
					{
						dealDamage(col.GetComponent<subPart>().rootPart);
					}
				}
			}
		}
	}
}
