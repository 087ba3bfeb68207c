/*
 * A spool-up hitscan gun built on fixedCannon. Update raises speed while the part is active and
 * above 30% hp. Once speed passes 90% of spoolTime, it accrues fireTimer and fires one raycast
 * shot per fireDelay. Each shot plays muzzle, shell and impact effects on clients and lays a
 * vapour trail through FireEffect; only the locally controlling instance sends damage. FadeEffects
 * decays the trails every frame, and the inherited FixedUpdate reload logic is emptied.
 */
using UnityEngine;
using UnityEngine.Networking;

public class fixedGatling : fixedCannon
{
	float fireTimer;
	public float armorPenetration;
	[SerializeField]
	Vector3 firingPoint;
	[SerializeField]
	ParticleSystem ps;
	[SerializeField]
	Transform psT;
	[SerializeField]
	ParticleSystem hitPs;
	[SerializeField]
	ParticleSystem.MainModule puffM;
	[SerializeField]
	Renderer barrelRend;
	[SerializeField]
	float fireDelay = 0.0556f, spoolTime = 5.0f, speed;
	RaycastHit hitData;
	int effectQueue = 0;
	[SerializeField]
	LineRenderer[] vaporTrails;
	/// <summary>
	/// Holds six timers, so vaporTrails must not have more than six entries.
	/// </summary>
	float[] trailTimers = new float[6];
	Vector3[] points = new Vector3[3];
	[SerializeField]
	Color FadedColor, FullColor;
	GradientAlphaKey[] keys;
	Gradient g = new Gradient();

	public override void Start()
	{
		doShells = PlayerPrefs.GetInt("emitShells") > 0;
		shellsM = shells.main;
		puffM = hitPs.main;
		shipMan = transform.root.GetComponent<shipManager>();
		psT.transform.position = transform.position + transform.TransformDirection(firingPoint);
		barrelRend.materials[0].EnableKeyword("_EMISSION");
		for(int i = 0; i < vaporTrails.Length; i++)
		{
			vaporTrails[i].positionCount = 3;
		}
		cool = Color.HSVToRGB(0.09f, 1, 0);
		heated = Color.HSVToRGB(0.09f, 1, 5);
		bMat = barrelRend.materials[0];
		if(sp != null)
		{
			r = new System.Random(sp.partNum);
		}
	}

	bool Active()
	{
		return fireOverride || (sp != null && sp.active);
	}

	public override void FixedUpdate()
	{
		
	}

	public override float Spin()
	{
		return 0;
	}

	public override float Bloom()
	{
		// Spread shrinks as speed climbs: with spoolTime 5, speed 4.5 gives 0 and full speed gives
		// -1.
		return (0.9f * spoolTime - speed) * 2;
	}

	public override void Update()
	{
		if (Active() && sp.hp / sp.props.maxHp > 0.3f)
		{
			// Speed grows by efficiency per second while active and falls by 1 per second
			// otherwise, clamped to [0, spoolTime].
			speed = Mathf.Clamp(speed + Time.deltaTime * shipMan.efficiency, 0, spoolTime);
		}
		else
		{
			temp -= 5 * Time.deltaTime;
			speed = Mathf.Clamp(speed - Time.deltaTime, 0, spoolTime);
		}
		FadeEffects();
		if(speed > 0.9f * spoolTime && sp.hp / sp.props.maxHp > 0.3f)
		{
			cloaded = false;
			fireTimer += Time.deltaTime * speed / spoolTime * shipMan.efficiency;
			if (slaveMode)
			{
				if (!audSrc.isPlaying)
				{
					audSrc.Play();
				}
				// Volume fades in over the last tenth of spool: speed 4.75 of 5 gives (0.95 -
				// 0.9)/0.1 = 0.5.
				audSrc.volume = ((speed / spoolTime) - 0.9f) / 0.1f;
				audSrc.pitch = speed / spoolTime;
			}
			else
			{
				if (!shipMan.WeaponAudios[sp.groupNum].audios[fireAudioType].isPlaying)
				{
					shipMan.WeaponAudios[sp.groupNum].audios[fireAudioType].Play();
				}
				shipMan.WeaponAudios[sp.groupNum].audios[fireAudioType].volume = ((speed / spoolTime) - 0.9f) / 0.1f;
				shipMan.WeaponAudios[sp.groupNum].audios[fireAudioType].pitch = speed / spoolTime;
			}
			// Fires every round owed this frame, so a long frame fires several.
			while (fireTimer > 0)
			{
				temp += 0.01f;
				fireTimer -= fireDelay;
				// Spread adds up to 0.2 of a random local offset to the backward axis.
				Vector3 direction = -transform.forward + (0.2f * transform.TransformDirection(randomCV2()));
				psT.forward = direction;
				ps.Play();
				bool hitsProc = (shipMan.pilot == playercontrol.localPC && !slaveMode) || (slaveMode && master.user == playercontrol.localPC); // computational power is two precious to be computing damage on all clients
				if (NetworkClient.active)
				{
					Vector3 v = -transform.rotation.eulerAngles;
					if (doShells)
					{
						shellsM.startRotationX = Mathf.Deg2Rad * v.x;
						shellsM.startRotationY = Mathf.Deg2Rad * v.y;
						shellsM.startRotationZ = Mathf.Deg2Rad * v.z;
						shells.Play();
					}
					if (Physics.Raycast(new Ray(transform.position + transform.TransformDirection(firingPoint), direction), out hitData, 60, 655617))
					{
						points[0] = transform.TransformPoint(firingPoint);
						points[1] = transform.TransformPoint(firingPoint) + Vector3.ClampMagnitude(direction, hitData.distance);
						points[2] = hitData.point;
						hitPs.transform.localPosition = Vector3.forward * hitData.distance;
						hitPs.transform.right = hitData.normal;
						v = hitPs.transform.rotation.eulerAngles;
						puffM.startRotationX = Mathf.Deg2Rad * v.x;
						puffM.startRotationY = Mathf.Deg2Rad * v.y;
						puffM.startRotationZ = Mathf.Deg2Rad * v.z;
						hitPs.Play();
					}
					else
					{
						points[0] = transform.TransformPoint(firingPoint);
						points[1] = transform.TransformPoint(firingPoint) + direction;
						points[2] = transform.TransformPoint(firingPoint) + (direction * 60.0f);
					}
					FireEffect();
				}
				if (hitsProc && hitData.collider != null)
				{
					shipPart enemySp = hitData.collider.GetComponent<shipPart>();
					if (enemySp == null && hitData.collider.GetComponent<subPart>() != null)
					{
						enemySp = hitData.collider.GetComponent<subPart>().rootPart.GetComponent<shipPart>();
					}
					if (enemySp != null)
					{
						// The range factor is 1 up to 30 units and 0.5 at 60. damageReduction is
						// then subtracted, and armorPenetration is added back up to that
						// reduction, clamped to 0..1000. Damage 10 at 45 units, with reduction 4
						// and penetration 2, gives 7.5 - 4 + 2 = 5.5.
						float dmgAmount = Mathf.Clamp(damage * Mathf.Clamp01(-(hitData.distance - 30.0f) / 60.0f + 1.0f) - enemySp.props.damageReduction + Mathf.Clamp(armorPenetration, 0, enemySp.props.damageReduction), 0, 1000);
						playercontrol.localPC.GetComponent<commands>().CmdDamagePart(enemySp.gameObject, dmgAmount);
						CrosshairManager.crosshair.HitMarker();
					}
					else if (hitData.collider.transform.root.GetComponent<playercontrol>())
					{
						playercontrol.localPC.GetComponent<playerHP>().CmdSendDamage(damage, hitData.collider.transform.root.gameObject);
						// The hit player's local hp drops at once, as well as through the command.
						hitData.collider.transform.root.gameObject.GetComponent<playerHP>().hp -= damage;
						CrosshairManager.crosshair.HitMarker();
					}
				}
			}
		} else {
			// Below firing speed the gun counts as loaded and its fire sound stops.
			cloaded = true;
			if (slaveMode)
			{
				audSrc.Stop();
			}
			else
			{
				shipMan.WeaponAudios[sp.groupNum].audios[fireAudioType].Stop();
			}
		}
		temp = Mathf.Clamp(temp, 0, 30);
		// The barrel spins at up to 600 degrees per second, scaled by spool fraction and
		// efficiency.
		barrelRend.transform.Rotate(0, 0, 600 * Time.deltaTime * Mathf.Clamp01(speed / spoolTime) * shipMan.efficiency);
		bMat.SetColor(emKeyWord, Color.Lerp(cool, heated, temp / 30.0f));
	}

	/// <summary>
	/// Reuses trails round-robin and gives the newest one a 0.333 s life.
	/// </summary>
	void FireEffect()
	{
		effectQueue = (effectQueue + 1) % vaporTrails.Length;
		vaporTrails[effectQueue].SetPositions(points);
		trailTimers[effectQueue] = 0.333f;
	}

	/// <summary>
	/// As each trail's timer runs out, its second and third alpha keys fade from 0.9 to 0 and its
	/// width grows from 0.07 to 0.24; each trail needs at least three alpha keys.
	/// </summary>
	void FadeEffects()
	{
		for(int i = 0; i < vaporTrails.Length; i++)
		{
			keys = vaporTrails[i].colorGradient.alphaKeys;
			g.colorKeys = vaporTrails[i].colorGradient.colorKeys;
			trailTimers[i] = Mathf.Clamp01(trailTimers[i] - Time.deltaTime);
			keys[1].alpha = Mathf.Lerp(0, 0.9f, trailTimers[i] / 0.333f);
			keys[2].alpha = Mathf.Lerp(0, 0.9f, trailTimers[i] / 0.333f);
			g.alphaKeys = keys;
			vaporTrails[i].colorGradient = g;
			vaporTrails[i].widthMultiplier = Mathf.Lerp(0.24f, 0.07f, trailTimers[i] / 0.333f);
		}
	}
}
