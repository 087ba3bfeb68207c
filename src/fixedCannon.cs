/*
 * Drives a networked ship cannon. Awake hooks the ship part's initialize and disablePart events.
 * initProps then registers the pressure-draw callback and files the part into a side list by
 * groupNum, and disableSpecial undoes both. Each frame, Update cools the barrel and checks whether
 * to fire: the cannon must be loaded, and its part active or fireOverride set. On the locally
 * controlling instance it then fires the projectile, sends a fire command and calls StartRecoil,
 * which clears cloaded, heats the barrel and triggers the animator. FixedUpdate feeds the reload
 * animation speed, and FinishReload sets cloaded back to true.
 */
using UnityEngine;
using UnityEngine.Networking;

public class fixedCannon : NetworkBehaviour
{
	/// <summary>
	/// True while a shot is ready. StartRecoil and EarlyReload clear it, FinishReload sets it, and
	/// GetPressureDraw reports draw only while it is false.
	/// </summary>
	public bool cloaded = true;
	public AudioSource audSrc;
	public GameObject reloadAudioGO;
	public AudioSource reloadedSound;
	/// <summary>
	/// When set, the cannon follows the turret in master instead of its own shipPart: Start does
	/// not fetch sp, sounds come from local audio sources, and firing rights follow master.user.
	/// </summary>
	public bool slaveMode;
	public turret master;

	public float damage;
	public float baseAccuracy;

	public GameObject lastShot, barrel;
	GameObject shot;
	public bool fireOverride;
	public GameObject cannonShot;
	public projectile p;
	/// <summary>
	/// Index into the group's WeaponAudios list for the fire sound; the value 4 is also what
	/// disableSpecial checks before stopping the group's shared audio.
	/// </summary>
	[SerializeField]
	public int fireAudioType;
	[SerializeField]
	int reloadAudioType;

	public Color heated, cool;
	/// <summary>
	/// Barrel heat: StartRecoil adds tempGain while below 30, Update removes 2 per second, and
	/// temp/30 blends the emission colour from cool to heated.
	/// </summary>
	public float temp;
	[SerializeField]
	float tempGain = 3;
	Vector3 unRecoiledPos, recoiledPos;

	public GameObject smokePuff;

	ParticleSystem smokePuffParticleSys;
	public ParticleSystem shells;
	public ParticleSystem.MainModule shellsM;
	public ParticleSystem longReloadPS;

	public shipManager shipMan;

	public System.Random r;

	public Vector3 projSpawnPoint = new Vector3(0, 0.3f, -1.8f);

	public Material bMat;

	public shipPart sp;
	[SerializeField]
	float BaseReloadSpeedMult = 1.0f;

	public Animator a;
	public int fireHash, reloadSpeedHash;
	int earlyReloadHash, reloadingHash;
	public string emKeyWord = "_EmissionColor";

	public bool doShells;

	public int pressureDraw;

	/// <summary>
	/// Hashing the parameter names once lets the animator be driven by int IDs, and subscribing
	/// here attaches the part handlers as soon as the component wakes.
	/// </summary>
	void Awake()
	{
		if (smokePuff != null)
		{
			smokePuffParticleSys = smokePuff.GetComponent<ParticleSystem>();
		}
		fireHash = Animator.StringToHash("Fire");
		reloadSpeedHash = Animator.StringToHash("ReloadSpeed");
		earlyReloadHash = Animator.StringToHash("EarlyReload");
		reloadingHash = Animator.StringToHash("reloading");

		if(GetComponent<shipPart>() != null)
		{
			GetComponent<shipPart>().initialize += initProps;
			GetComponent<shipPart>().disablePart += disableSpecial;
		}
	}

	/// <summary>
	/// Reseeds the generator used by randomCV2; instances given the same seed draw the same spread
	/// sequence, and initProps seeds with the part number.
	/// </summary>
	public void Seed(int s)
	{
		r = new System.Random(s);
	}

	public virtual void Start()
	{
		if (!slaveMode)
		{
			sp = GetComponent<shipPart>();
		}

		doShells = PlayerPrefs.GetInt("emitShells") > 0;

		audSrc = gameObject.GetComponent<AudioSource>();
		if (reloadAudioGO != null)
		{
			reloadedSound = reloadAudioGO.GetComponent<AudioSource>();
		}
		if (barrel != null
		    && barrel.GetComponent<Renderer>() != null)
		{
			barrel.GetComponent<Renderer>().materials[0].EnableKeyword("_EMISSION");
			bMat = barrel.GetComponent<Renderer>().materials[0];
		}

		// Server only: a private copy of the projectile is spawned and hidden, then RpcSyncProj
		// links it to this cannon on clients; Spawn comes first so clients can resolve the object
		// passed to the RPC.
		if (p != null & NetworkServer.active)
		{
			p = Instantiate(p.gameObject).GetComponent<projectile>();
			NetworkServer.Spawn(p.gameObject);
			p.gameObject.SetActive(false);
			RpcSyncProj(gameObject, p.gameObject);
			p.c = this;
		}

		// Both colours use hue 0.09 and saturation 1; value 0 gives black and 5 an over-bright
		// emission, so the Update lerp runs from no glow to strong glow.
		cool = Color.HSVToRGB(0.09f, 1, 0);
		heated = Color.HSVToRGB(0.09f, 1, 5);
		if(a.GetBehaviour<SMReload>() != null)
		{
			a.GetBehaviour<SMReload>().fc = this;
			a.GetBehaviour<SMDrainMag>().fc = this;
		}
		if (shells != null)
		{
			shellsM = shells.main;
		}
	}

	/// <summary>
	/// Draw applies only while unloaded: with pressureDraw 4, a loaded cannon returns 4*0 = 0 and
	/// an unloaded one 4*1 = 4.
	/// </summary>
	public virtual int GetPressureDraw()
	{
		return (pressureDraw * (cloaded ? 0 : 1));
	}

	/// <summary>
	/// groupNum 0 to 3 selects the portside, starboard, forward or aft list; any other value joins
	/// no list.
	/// </summary>
	public void initProps()
	{
		shipMan = transform.root.GetComponent<shipManager>();
		shipMan.SubscribeDraw(GetPressureDraw);
		if(gameObject.GetComponent<shipPart>().groupNum == 0)
		{
			shipMan.sProps.portsideCannons.Add(GetComponent<shipPart>());
		}
		else if (gameObject.GetComponent<shipPart>().groupNum == 1)
		{
			shipMan.sProps.starboardCannons.Add(GetComponent<shipPart>());
		}
		else if (gameObject.GetComponent<shipPart>().groupNum == 2)
		{
			shipMan.sProps.forwardCannons.Add(GetComponent<shipPart>());
		}
		else if (gameObject.GetComponent<shipPart>().groupNum == 3)
		{
			shipMan.sProps.aftCannons.Add(GetComponent<shipPart>());
		}
		if (!slaveMode && sp != null)
		{
			Seed(sp.partNum);
		}
	}

	/// <summary>
	/// Runs on clients to link projectile and cannon both ways and keep the projectile hidden until
	/// fired.
	/// </summary>
	[ClientRpc]
	void RpcSyncProj(GameObject cannon, GameObject proj)
	{
		proj.GetComponent<projectile>().c = cannon.GetComponent<fixedCannon>();
		cannon.GetComponent<fixedCannon>().p = proj.GetComponent<projectile>();
		if(proj.GetComponent<projectile>().pID == 50)
		{
			cannon.GetComponent<fixedCannon>().lastShot = gameObject;
		}
		proj.gameObject.SetActive(false);
	}

	/// <summary>
	/// Mirror of initProps: drops the draw callback and removes the part from its side list. For
	/// fire audio 4, the group's shared sound is stopped only when no fixedGatling remains in that
	/// list.
	/// </summary>
	public void disableSpecial()
	{
		transform.root.GetComponent<shipManager>().UnsubscribeDraw(GetPressureDraw);
		if (sp != null & !slaveMode)
		{
			if (gameObject.GetComponent<shipPart>().groupNum == 0)
			{
				gameObject.transform.parent.GetComponent<shipProps>().portsideCannons.Remove(sp);
				if(fireAudioType == 4)
				{
					bool found = false;
					foreach (shipPart part in shipMan.sProps.portsideCannons)
					{
						if (part.GetComponent<fixedGatling>())
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						shipMan.WeaponAudios[sp.groupNum].audios[4].Stop();
					}
				}
			}
			else if (gameObject.GetComponent<shipPart>().groupNum == 1)
			{
				gameObject.transform.parent.GetComponent<shipProps>().starboardCannons.Remove(sp);
				if (fireAudioType == 4)
				{
					bool found = false;
					foreach (shipPart part in shipMan.sProps.starboardCannons)
					{
						if (part.GetComponent<fixedGatling>())
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						shipMan.WeaponAudios[sp.groupNum].audios[4].Stop();
					}
				}
			}
			else if (gameObject.GetComponent<shipPart>().groupNum == 2)
			{
				gameObject.transform.parent.GetComponent<shipProps>().forwardCannons.Remove(sp);
				if (fireAudioType == 4)
				{
					bool found = false;
					foreach (shipPart part in shipMan.sProps.forwardCannons)
					{
						if (part.GetComponent<fixedGatling>())
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						shipMan.WeaponAudios[sp.groupNum].audios[4].Stop();
					}
				}
			}
			else if (gameObject.GetComponent<shipPart>().groupNum == 3)
			{
				gameObject.transform.parent.GetComponent<shipProps>().aftCannons.Remove(sp);
				if (fireAudioType == 4)
				{
					bool found = false;
					foreach (shipPart part in shipMan.sProps.aftCannons)
					{
						if (part.GetComponent<fixedGatling>())
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						shipMan.WeaponAudios[sp.groupNum].audios[4].Stop();
					}
				}
			}
		}
		// A projectile with pID 22 is detonated in place at five times its damage when the part is
		// disabled.
		if (cannonShot != null && cannonShot.GetComponent<projectile>().pID == 22)
		{
			p.sender = null;
			p.transform.position = transform.position;
			p.serverShot = isServer;
			p.damage *= 5;
			p.predict.point = transform.position;
			p.explode();
			p.CleanUp();
		}
		if (lastShot != null && lastShot.GetComponent<Harpoon>() != null)
		{
			lastShot.GetComponent<Harpoon>().TryToDestroy();
		}
	}

	/// <summary>
	/// Reload speed is 0 while a pID 50 or 1 projectile still has a live lastShot. Otherwise it is
	/// efficiency × BaseReloadSpeedMult, 0 at 30% hp or less, and ×0.6 when efficiency is below 1;
	/// efficiency 0.8 at half hp gives 0.48.
	/// </summary>
	public virtual void FixedUpdate()
	{
		if(a != null & shipMan != null)
		{
			if ((p.pID == 50 | p.pID == 1) & lastShot!=null)
			{
				a.SetFloat(reloadSpeedHash, 0);
			}
			else
			{
				a.SetFloat(reloadSpeedHash, shipMan.efficiency * BaseReloadSpeedMult * ((sp.hp / sp.props.maxHp > 0.3f) ? 1 : 0) * ((shipMan.efficiency >= 1) ? 1 : 0.6f));
			}
		}
	}

	public void longReloadStart()
	{
		longReloadPS.Play();
	}

	/// <summary>
	/// Empties the cannon without firing and triggers the animator's EarlyReload path.
	/// </summary>
	public void EarlyReload()
	{
		cloaded = false;
		a.SetTrigger(earlyReloadHash);
	}

	public virtual void Update()
	{
		if (shipMan == null) { return; }
		if (temp > 0)
		{
			temp -= Time.deltaTime * 2.0f;
		}

		if(bMat != null)
		{
			bMat.SetColor(emKeyWord, Color.Lerp(cool, heated, temp / 30.0f));
		}
		// sp.active is reset at once, so each activation yields one shot.
		if (((fireOverride) || (!slaveMode && sp != null && sp.active)) && cloaded)
		{
			if (sp != null & !slaveMode)
			{
				sp.active = false;
			}
			// Only one instance fires: the local pilot's for a normal cannon, the local turret
			// user's for a slave, or the server's when the turret is AI-run.
			if ((shipMan.pilot == playercontrol.localPC && !slaveMode) || (slaveMode && master.user == playercontrol.localPC) || (slaveMode && master.isServer && master.isAI))
			{
				GameObject fireSender;
				if (slaveMode)
				{
					fireSender = master.user;
				}
				else
				{
					fireSender = shipMan.pilot;
				}
				if (a != null)
				{
					// With a sender the projectile fires locally and a command goes to the server;
					// without one the shot goes through commands.cmds directly.
					if(fireSender != null)
					{
						p.fire();
						playercontrol.localPC.GetComponent<commands>().CmdFireCannon(gameObject);
					} else {
						commands.cmds.FireCannon(gameObject, true);
					}
					StartRecoil();
				}
			}
		}
	}

	/// <summary>
	/// After firing but before the reloading-tagged state this returns normalizedTime × 0.15.
	/// During reload it returns normalizedTime × 0.85 + 0.15, so halfway gives 0.575; otherwise it
	/// returns 0.
	/// </summary>
	public virtual float Spin()
	{
		AnimatorStateInfo state = this.a.GetCurrentAnimatorStateInfo(0);
		if (!(state.tagHash == reloadingHash) & !cloaded)
		{
			return state.normalizedTime * 9.0f / 60.0f;
		}
		else if (state.tagHash == reloadingHash)
		{
			return state.normalizedTime * 51.0f / 60.0f + 0.15f;
		}
		return 0;
	}

	public virtual float Bloom()
	{
		return temp / 2.0f;
	}

	/// <summary>
	/// Takes a uniform random angle and scales the unit vector by a random length in [0,1), giving
	/// a point inside the unit circle; r must be seeded first.
	/// </summary>
	public Vector2 randomCV2()
	{
		Vector2 v2 = Vector2.zero;
		float ang = (float)(r.NextDouble() * 2 * Mathf.PI);
		v2.x = Mathf.Cos(ang);
		v2.y = Mathf.Sin(ang);
		v2 *= (float)r.NextDouble();
		return v2;
	}

	public virtual void StartRecoil()
	{
		if (smokePuffParticleSys != null)
		{
			smokePuffParticleSys.Play();
		}
		if (audSrc != null & slaveMode)
		{
			audSrc.Play();
		}
		// Non-slave cannons share the group's fire source and only start it when it is silent, so
		// several barrels firing together play one sound.
		if(!slaveMode && !shipMan.WeaponAudios[sp.groupNum].audios[fireAudioType].isPlaying)
		{
			shipMan.WeaponAudios[sp.groupNum].audios[fireAudioType].Play();
		}
		cloaded = false;
		// Heat rises only while under 30, so temp can reach at most 30 + tempGain.
		if (temp < 30)
		{
			temp += tempGain;
		}
		if (a != null)
		{
			a.SetTrigger(fireHash);
		}
	}

	/// <summary>
	/// Casings are emitted only on non-server instances; the negated euler angles are converted to
	/// radians because startRotation takes radians.
	/// </summary>
	public void StartReload()
	{
		if (shells != null & doShells)
		{
			Vector3 v = -transform.rotation.eulerAngles;
			if ((sp != null && !isServer) || (slaveMode && !master.isServer))
			{
				shellsM.startRotationX = Mathf.Deg2Rad * v.x;
				shellsM.startRotationY = Mathf.Deg2Rad * v.y;
				shellsM.startRotationZ = Mathf.Deg2Rad * v.z;
				shells.Play();
			}
		}
	}

	/// <summary>
	/// Non-slave cannons play the group's reload sound if it is silent, slaves their own reloaded
	/// sound; either way the cannon is marked loaded.
	/// </summary>
	public void FinishReload()
	{
		if (!slaveMode)
		{
			if (!shipMan.WeaponAudios[sp.groupNum].audios[reloadAudioType].isPlaying)
			{
				shipMan.WeaponAudios[sp.groupNum].audios[reloadAudioType].Play();
			}
		}
		else
		{
			reloadedSound.Play();
		}
		cloaded = true;
	}
}
