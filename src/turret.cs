/*
 * A crewed ship turret with two child cannons, synced over Unity networking. The server spawns the
 * cannons in InitGuns, and RpcSyncGuns repeats the same setup on clients. mount and dismount hand
 * the local player's movement, look and crosshair to the turret and give them back. While a local
 * player is mounted, Update turns mouse input into pitch and yaw, sends throttled rotation and
 * fire-state commands, and rotateTowards moves the ring (pitch) and swivel (yaw). Everyone else
 * follows the synced desiredRot through rotateTowardsNetwork or rotateTowardsAI. The shipManager
 * pulls power use through GetPressureDraw.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

public class turret : Activatable {	
	public GameObject user;
	private GameObject userCam;
	private bool _isActive = false;
	/// <summary>
	/// The setter always toggles the pilot dummy. When the turret turns active for someone other
	/// than the local player, it stops and restarts the string-started network coroutine so that
	/// only one copy runs.
	/// </summary>
	public bool isActive { 
		get { return _isActive; } 
		set { 
			_isActive = value;
			toggleDummy (value);
			if (value && playercontrol.localPC != user) {
				StopCoroutine ("rotateTowardsNetwork");
				StartCoroutine ("rotateTowardsNetwork");
			}
		}
	}
	public bool isAI = false;
	public Transform headPostion;
	private GameObject node;
	private bool newState;
	private Vector3 entryPos;
	private Quaternion entryRot;
	private bool activationFrame = false;
	private bool symbolicG1On = false;
	private bool symbolicG2On = false;

	/// <summary>
	/// Synced fire states that Update applies to the cannons whenever the local player is not the
	/// one driving this turret.
	/// </summary>
	[SyncVar]
	public bool g1On;
	[SyncVar]
	public bool g2On;
	public GameObject swivel;
	public GameObject ring;
	public GameObject g1Prefab;
	public GameObject g2Prefab;
	public Transform anchor1;
	public Transform anchor2;
	public fixedCannon g1;
	public fixedCannon g2;
	public GameObject aiModule;
	public GameObject pilotDummy;
	public Renderer[] pilotRend;
	private Quaternion oldRot;
	private float rotTimer;
	public float turnSpeed;
	[SerializeField]
	private int flip = 1;
	[SerializeField]
	private bool reloadable = false;
	private System.Random r;
	/// <summary>
	/// Target rotation for the network and AI coroutines. Init sets it to a yaw of 180 degrees.
	/// </summary>
	[SyncVar]
	public Quaternion desiredRot;
	[SerializeField]
	private shipPart sp;
	[SerializeField]
	private int pressureDraw;

	private Vector3 userRot;
	private Vector3 userCamRot;
	public float angleOff;
	[SerializeField]
	private PlayerDummy playerDummy;

	public float hAngleMax;
	public float vAngleMaxUpper;
	public float vAngleMaxLower;

	public bool onTarget = false;

	/// <summary>
	/// Ties setup and teardown to the shipPart's initialize and disablePart events.
	/// </summary>
	public override void Awake () {
		base.Awake();
		GetComponent<shipPart>().initialize += initProps;
		GetComponent<shipPart>().disablePart += disableSpecial;
	}

	public void initProps () {
		transform.parent.GetComponent<shipProps>().weapons.Add (gameObject);
		node = transform.parent.gameObject;
	}

	/// <summary>
	/// Adds the turret's own draw while active to each cannon's draw while it is not loaded. For
	/// example, a draw of 5 while active, g1 at 3 and unloaded, and g2 at 3 and loaded gives 5 + 3
	/// + 0 = 8. Without g1 it returns 0.
	/// </summary>
	public virtual int GetPressureDraw (){
		if (g1 == null) {
			return 0;
		}
		int ret = pressureDraw * (isActive ? 1 : 0);
		ret += g1.pressureDraw * (g1.cloaded ? 0 : 1);
		if (g2 != null) {
			ret += g2.pressureDraw * (g2.cloaded ? 0 : 1);
		}
		return ret;
	}

	/// <summary>
	/// Clients expect g1 to have been assigned already by RpcSyncGuns, because they only attach the
	/// shipManager here.
	/// </summary>
	public override void Init () {
		base.Init();
		if (isServer) {
			InitGuns();
			RpcSyncGuns (g1Prefab, g2Prefab);
		} else {
			g1.shipMan = sm;
			if (g2 != null) {
				g2.shipMan = sm;
			}
		}
		transform.root.GetComponent<shipManager>().SubscribeDraw (GetPressureDraw);
		if (node == null && transform.parent != null) {
			node = transform.parent.gameObject;
		}
		desiredRot = Quaternion.Euler (0f, 180f, 0f);
		StartCoroutine ("rotateTowardsNetwork");
	}

	public float GetSpinL () {
		return g1.Spin ();
	}
	public float GetBloomL () {
		return g1.Bloom ();
	}
	public float GetSpinR () {
		if (g2 != null) {
			return g2.Spin ();
		} else {
			return g1.Spin ();
		}
	}
	public float GetBloomR () {
		if (g2 != null) {
			return g2.Bloom ();
		} else {
			return g1.Bloom ();
		}
	}

	/// <summary>
	/// Each prefab field is replaced by its spawned instance, so the RPC that follows passes live
	/// networked objects. g2 is seeded with partNum + 1 so the two cannons get different seeds.
	/// Both cannons are fully configured before NetworkServer.Spawn.
	/// </summary>
	private void InitGuns () {
		if (g1Prefab != null) {
			g1Prefab = Instantiate (g1Prefab);
			g1 = g1Prefab.GetComponent<fixedCannon>();
			g1.transform.position = anchor1.position;
			g1.transform.rotation = anchor1.rotation;
			g1.transform.parent = anchor1;
			g1.Seed (GetComponent <shipPart>().partNum);
			g1.slaveMode = true;
			g1.master = this;
			g1.sp = GetComponent<shipPart> ();
			g1.shipMan = transform.root.GetComponent<shipManager>();
			NetworkServer.Spawn (g1Prefab);
		} else {
			g1Prefab = null;
		}
		if (g2Prefab != null) {
			g2Prefab = Instantiate (g2Prefab);
			g2 = g2Prefab.GetComponent <fixedCannon> ();
			g2.transform.position = anchor2.position;
			g2.transform.rotation = anchor2.rotation;
			g2.transform.parent = anchor2;
			g2.Seed (GetComponent<shipPart> ().partNum + 1);
			g2.slaveMode = true;
			g2.master = this;
			g2.sp = GetComponent<shipPart> ();
			g2.shipMan = transform.root.GetComponent<shipManager>();
			NetworkServer.Spawn (g2Prefab);
		} else {
			g2Prefab = null;
		}
		RpcSyncGuns (g1Prefab, g2Prefab);
	}

	[ClientRpc]
	private void RpcSyncGuns (GameObject gun1, GameObject gun2) {
		if (isServer) {
			return;
		}
		if (gun1 != null) {
			g1 = gun1.GetComponent <fixedCannon> ();
			g1.transform.position = anchor1.position;
			g1.transform.rotation = anchor1.rotation;
			g1.transform.parent = anchor1;
			g1.Seed (GetComponent<shipPart> ().partNum);
			g1.slaveMode = true;
			g1.master = this;
			g1.sp = GetComponent<shipPart> ();
			g1.shipMan = transform.root.GetComponent<shipManager>();
		}
		if (gun2 != null) {
			g2 = gun2.GetComponent <fixedCannon> ();
			g2.transform.position = anchor2.position;
			g2.transform.rotation = anchor2.rotation;
			g2.transform.parent = anchor2;
			g2.Seed (GetComponent<shipPart> ().partNum + 1);
			g2.slaveMode = true;
			g2.master = this;
			g2.sp = GetComponent<shipPart> ();
			g2.shipMan = transform.root.GetComponent<shipManager>();
		}
	}

	/// <summary>
	/// Reverses initProps and the SubscribeDraw call made in Init. A forced dismount runs only on
	/// the machine whose local player is mounted.
	/// </summary>
	public void disableSpecial () {
		transform.root.GetComponent<shipManager>().UnsubscribeDraw (GetPressureDraw);
		transform.parent.GetComponent<shipProps>().weapons.Remove (gameObject);
		if (isActive && user == playercontrol.localPC) {
			dismount ();
		}
	}	

	public override string GetNote () {
		if (user == null) {
			return "E: Pilot Turret";
		}
		if (user == playercontrol.localPC) {
			return "Dismount";
		}
		return "Busy";
	}

	/// <summary>
	/// Mounting is only requested here. The command goes through the commands component on the
	/// activator's parent, and mount runs when the request is answered.
	/// </summary>
	public override void Activate (GameObject activator) {
		activator.transform.parent.GetComponent<commands>().CmdTurretMountRequest(gameObject);
	}
	public override void Deactivate (GameObject activator) {
		user.GetComponent<commands>().CmdTurretDismount (gameObject, user);
		dismount ();
	}
	public void dismount () {
		// AI turrets never go through player dismount; an unmanned turret has nothing to undo.
		if (isAI || !isActive) {
			return;
		}
		isActive = false;
		// On the host, this refreshes userCam from the local player's camera before the restore
		// steps below use it.
		if (isServer) {
			if (playercontrol.localPC != null && user == playercontrol.localPC) {
				user = playercontrol.localPC;
				userCam = user.GetComponent<playercontrol>().cam;
			}
		}
		user.GetComponent<playerHP>().fallDmgImmune();
		user.GetComponent<commands>().toggleVisibility (true);
		user.GetComponent<playercontrol>().movementOverride = false;
		user.GetComponent<playercontrol>().lookOverride = false;
		user.GetComponent<playercontrol>().skeleton.GetComponent<Animator>().SetBool ("hideArms", false);
		CrosshairManager.crosshair.toggleDot (true);
		CrosshairManager.crosshair.setBloomMode ("additive", null);
		// The player is unparented before being moved. entryPos is stored relative to the ship
		// root, so the exit point follows the ship even if it moved while the player was mounted.
		user.transform.parent = null;
		userCam.transform.localPosition = new Vector3 (0f, user.GetComponent<playercontrol>().camHeight, 0f);
		user.GetComponent<playercontrol>().newPlat = true;
		user.transform.position = transform.root.TransformPoint (entryPos);
		user.GetComponent<playercontrol>().activeLocalPlatformPoint = transform.root.InverseTransformPoint (user.transform.position);
		// Puts back the layer that mount changed.
		user.layer = 17;
		user.GetComponent<playerHP>().resetFallTimer();
		user.transform.rotation = entryRot;
		userCam.transform.forward = user.transform.forward;
		userCam.GetComponent<playerBrain>().activePart = null;
		g1.fireOverride = false;
		if (g2 != null) {
			g2.fireOverride = false;
		}
		// References are cleared before the network coroutine restarts, so its loop condition sees
		// an unmanned turret and keeps following desiredRot.
		userCam = null;
		user = null;
		StopCoroutine ("rotateTowardsNetwork");
		StartCoroutine ("rotateTowardsNetwork");
	}
	/// <summary>
	/// user and userCam must be set before isActive, so that the setter's toggleDummy can style the
	/// dummy and its local-player check sees the new user. entryPos is taken before the player is
	/// reparented.
	/// </summary>
	public void mount (GameObject activator) {
		userCam = activator.GetComponent<playercontrol>().cam;
		user = activator;
		isActive = true;
		user.GetComponent<commands>().toggleVisibility (false);
		user.GetComponent<playercontrol>().movementOverride = true;
		user.GetComponent<playercontrol>().lookOverride = true;
		user.GetComponent<playercontrol>().skeleton.GetComponent<Animator>().SetBool ("hideArms", true);
		CrosshairManager.crosshair.toggleDot (false);
		CrosshairManager.crosshair.setBloomMode ("turret", this);
		entryPos = transform.root.InverseTransformPoint (user.transform.position);
		user.GetComponent<playerInventory>().setActiveTool (-1);
		user.transform.parent = gameObject.transform;
		user.transform.rotation = swivel.transform.rotation;
		userCam.transform.rotation = ring.transform.rotation;
		// Turns the player half a turn relative to the swivel. rotateTowardsNetwork mirrors this
		// by adding 180 degrees to the yaw.
		user.transform.Rotate (new Vector3 (0f, 180f, 0f));
		user.layer = 19;
		user.GetComponent<playerHP>().resetFallTimer();
		entryRot = user.transform.rotation;
		userCam.GetComponent<playerBrain>().activePart = gameObject;
		user.transform.position = transform.TransformPoint (new Vector3 (0f, 1.5f, 0f));
		user.GetComponent<playercontrol>().newPlat = true;
		user.GetComponent<playercontrol>().lookOverride = true;
		// Stops the same E press that mounted the turret from dismounting it in Update on the same
		// frame.
		activationFrame = true;
		StartCoroutine (rotateTowards ());
	}
	private void Update () {
		if (g1 == null) {
			return;
		}
		// Remote viewers and server-side AI drive the cannons from the synced flags instead of
		// local input.
		if (playercontrol.localPC != user || (isServer && isAI)) {
			if (g1 != null) {
				g1.fireOverride = g1On;
			}
			if (g2 != null) {
				g2.fireOverride = g2On;
			}
		}
		if (isActive && user == playercontrol.localPC && Cursor.lockState == CursorLockMode.Locked) {
			// Pitch builds up from mouse Y scaled by camera sensitivity. It is clamped to the
			// vertical range, mirrored when flip is not positive.
			userCamRot.x += Input.GetAxis ("Mouse Y") * Time.deltaTime * userCam.GetComponent<cameraControl>().sensitivity;
			if (flip > 0) {
				userCamRot.x = Mathf.Clamp (userCamRot.x, vAngleMaxLower, vAngleMaxUpper);
			} else {
				userCamRot.x = Mathf.Clamp (userCamRot.x, -vAngleMaxUpper, -vAngleMaxLower);
			}
			if (Cursor.lockState == CursorLockMode.Locked) {
				userCam.transform.localEulerAngles = -userCamRot;
			}
			// C#'s % keeps the sign, so yaw stays between -360 and 360. For example, -370 becomes
			// -10.
			userRot.y += Time.deltaTime * Input.GetAxis ("Mouse X") * userCam.GetComponent<cameraControl>().sensitivity * flip;
			userRot.y = userRot.y % 360f;
			user.transform.localRotation = Quaternion.Euler (userRot + Vector3.up * angleOff);
		
			if (!Cursor.visible) {
				if (reloadable) {
					if (Input.GetKeyDown (KeyCode.R)) {
						if (g1.cloaded && g2 != null && g2.cloaded) {
							EarlyReload ();
							user.GetComponent<commands>().CmdEarlyReload (gameObject);
						}
					}
				}
				// Fire commands are edge-triggered, so a command goes out only when a button's
				// held state changes.
				if (Input.GetKey (KeyCode.Mouse0)) {
					if (!symbolicG1On) {
						symbolicG1On = true;
						user.GetComponent<commands>().CmdSpoolLeft (gameObject, true);
					}
				} else {
					if (symbolicG1On) {
						symbolicG1On = false;
						user.GetComponent<commands>().CmdSpoolLeft (gameObject, false);
					}
				}
				if (Input.GetKey (KeyCode.Mouse1)) {
					if (!symbolicG2On) {
						symbolicG2On = true;
						user.GetComponent<commands>().CmdSpoolRight (gameObject, true);
					}
				} else {
					if (symbolicG2On) {
						symbolicG2On = false;
						user.GetComponent<commands>().CmdSpoolRight (gameObject, false);
					}
				}
			}
			if (g1 != null) {
				g1.fireOverride = symbolicG1On;
			}
			if (g2 != null) {
				g2.fireOverride = symbolicG2On;
			}
			// A rotation is sent when it has moved more than 0.5 degrees and 0.05 s have passed,
			// or every second no matter what. Within the first 0.1 s oldRot follows nu. After that
			// it is held, so slow drift builds up against it until it crosses 0.5 degrees.
			rotTimer += Time.deltaTime;
			Vector3 rot = user.transform.localRotation.eulerAngles + userCam.transform.localRotation.eulerAngles;
			Quaternion nu = Quaternion.Euler (rot);
			if ((Quaternion.Angle (nu, oldRot) > .5f && rotTimer > .05f) || rotTimer > 1f) {
				playercontrol.localPC.GetComponent<commands>().CmdRotateTurret (gameObject, nu);
				rotTimer = 0f;
			} else if (rotTimer > .1f) {
			} else {
				oldRot = nu;
			}
			// Dismounting needs HUD bit 2 set. If activationFrame is set, it is cleared here
			// instead, so the next E press counts.
			if (Input.GetKeyDown (KeyCode.E) && !activationFrame && ((int)UI_HUDManager.HUDCanvas.huds & 1<<2) > 0) {
				user.GetComponent<commands>().CmdTurretDismount (gameObject, user);
			} else if (activationFrame)
				activationFrame = false;
		}
	}

	/// <summary>
	/// Picks a random direction and a length that is uniform in [0, 1), not uniform over area.
	/// Points therefore cluster toward the center of the unit disc.
	/// </summary>
	private Vector2 randomCV2 () {
		Vector2 ret = Vector2.zero;
		float ang = (float)(r.NextDouble() * 2d * Mathf.PI);
		ret.x = Mathf.Cos (ang);
		ret.y = Mathf.Sin (ang);
		ret *= (float)r.NextDouble();
		return ret;
	}
	public void EarlyReload () {
		g1.EarlyReload ();
		if (g2 != null) {
			g2.EarlyReload ();
		}
	}

	/// <summary>
	/// Runs after other updates, so it pins the player to the head position each frame. Locally the
	/// body sits 0.5 below the camera along its up axis, times flip. Remotely it sits 0.5 along the
	/// ring's up axis, and the name tag is repositioned.
	/// </summary>
	private void LateUpdate () {
		if (user != null && isActive) {
			user.transform.localEulerAngles = new Vector3 (0f, user.transform.localEulerAngles.y, headPostion.localEulerAngles.z);
			if (userCam != null) {
				user.transform.position = headPostion.position - userCam.transform.up * 0.5f * flip;
				userCam.transform.position = headPostion.position;
			} else {
				user.transform.position = headPostion.position - ring.transform.up * 0.5f;
				user.GetComponent <playerHP>().PositionNameTag();
			}
		}
		if (isServer && !isAI) {
			// A destroyed player object compares equal to null in Unity. The server then resets
			// the turret's state and broadcasts a dismount.
			if (isActive && user == null) {
				user = null;
				isActive = false;
				g1On = false;
				g2On = false;
				g1.fireOverride = false;
				if (g2 != null) {
					g2.fireOverride = false;
				}
				commands.cmds.RpcDismountTurret (gameObject, null);
			}
		}
	}
		
	/// <summary>
	/// Recolors the pilot dummy's eye material with the user's team color. The renderer and
	/// material slot depend on the helmet variant.
	/// </summary>
	private void toggleDummy (bool newState) {
		pilotDummy.SetActive (newState);
		if (user != null) {
			playerHP php = user.GetComponent<playerHP> ();
			playerDummy.ConfigureBody (php.isCaptain, php.isMod, php.helmet, php.rightLowerLeg);
			Material[] tmats = pilotRend [0].materials;
			tmats [1] = php.TeamEyeColors [user.GetComponent<playerHP> ().team];
			pilotRend [0].materials = tmats;
			switch (php.helmet) {
			case 0:
				tmats = pilotRend [1].materials;
				tmats [2] = php.TeamEyeColors [user.GetComponent<playerHP> ().team];
				pilotRend [1].materials = tmats;
				break;
			case 1:
				tmats = pilotRend [2].materials;
				tmats [1] = php.TeamEyeColors [user.GetComponent<playerHP> ().team];
				pilotRend [2].materials = tmats;
				break;
			case 2:
				tmats = pilotRend [3].materials;
				tmats [3] = php.TeamEyeColors [user.GetComponent<playerHP> ().team];
				pilotRend [3].materials = tmats;
				break;
			default:
				break;
			}
		}
	}

	/// <summary>
	/// The step per frame is efficiency * turnSpeed * deltaTime / fixedDeltaTime degrees, so
	/// turnSpeed is counted per physics tick. With efficiency 1, turnSpeed 2 and fixedDeltaTime
	/// 0.02, a 0.01 s frame turns 1 degree. The loop ends when the local player dismounts.
	/// </summary>
	public IEnumerator rotateTowards () {
		while (isActive && user == playercontrol.localPC) {
			Quaternion ringDesRot = Quaternion.Euler (new Vector3 (Mathf.Clamp (userCamRot.x * flip, vAngleMaxLower, vAngleMaxUpper), 0f, 0f));
			ring.transform.localRotation = Quaternion.RotateTowards (ring.transform.localRotation, ringDesRot, node.GetComponent<shipManager>().efficiency * turnSpeed * Time.deltaTime / Time.fixedDeltaTime);

			Quaternion swivDesRot = Quaternion.Euler (new Vector3 (0f, Mathf.Clamp (userRot.y, -hAngleMax, hAngleMax), 0f));
			swivel.transform.localRotation = Quaternion.RotateTowards (swivel.transform.localRotation, swivDesRot, node.GetComponent<shipManager>().efficiency * turnSpeed * Time.deltaTime / Time.fixedDeltaTime);
			yield return new WaitForEndOfFrame ();
		}
	}
	/// <summary>
	/// Runs for anyone who is not the locally mounted player and stops for AI turrets. Pitch is
	/// negated by flip, and yaw gets the same 180-degree offset that mount applies.
	/// </summary>
	private IEnumerator rotateTowardsNetwork () {
		while (!(isActive && user == playercontrol.localPC) && !isAI) {
			Quaternion ringDesRot = Quaternion.Euler (new Vector3 (-flip * desiredRot.eulerAngles.x, 0f, 0f));
			ring.transform.localRotation = Quaternion.RotateTowards (ring.transform.localRotation, ringDesRot, node.GetComponent<shipManager> ().efficiency * turnSpeed * Time.deltaTime / Time.fixedDeltaTime);
		
			Quaternion swivDesRot = Quaternion.Euler (new Vector3 (0f, desiredRot.eulerAngles.y + 180f, 0f));
			swivel.transform.localRotation = Quaternion.RotateTowards (swivel.transform.localRotation, swivDesRot, node.GetComponent<shipManager> ().efficiency * turnSpeed * Time.deltaTime / Time.fixedDeltaTime);
			yield return new WaitForEndOfFrame ();
		}
	}
	public IEnumerator rotateTowardsAI () {
		while (!(isActive && user != null)) {
			// A negated pitch strictly between -90 and -28 is clamped to -28. A desiredRot x of 40
			// gives -28, while an x of 10 gives -10.
			float ringAngle = (-desiredRot.eulerAngles.x < -28f && -desiredRot.eulerAngles.x > -90f) ? -28f : -desiredRot.eulerAngles.x;
			Quaternion ringDesRot = Quaternion.Euler (new Vector3 (ringAngle, 0f, 0f));
			// This version waits for each physics step, so it turns a fixed efficiency * turnSpeed
			// degrees per tick with no delta-time scaling.
			ring.transform.localRotation = Quaternion.RotateTowards (ring.transform.localRotation, ringDesRot, node.GetComponent<shipManager>().efficiency * turnSpeed);

			Quaternion swivDesRot = Quaternion.Euler (new Vector3 (0f, desiredRot.eulerAngles.y + 180f, 0f));
			swivel.transform.localRotation = Quaternion.RotateTowards (swivel.transform.localRotation, swivDesRot, node.GetComponent<shipManager>().efficiency * turnSpeed);

			// The turret counts as on target once both the ring and the swivel are within 3
			// degrees of their goals.
			if (Quaternion.Angle (ringDesRot, ring.transform.localRotation) < 3f && Quaternion.Angle (swivDesRot, swivel.transform.localRotation) < 3f) {
				onTarget = true;
			} else {
				onTarget = false;
			}
			yield return new WaitForFixedUpdate ();
		}
	}
}
