/*
 * Ship's helm, which a player mounts through a command. While mounted, it pins the player to the
 * wheel, reads drive keys into the ship manager every frame on the pilot's machine, and sends the
 * control state whenever it changes. Mount and Dismount each shift the ship's overrideAI counter
 * by one, and Dismount turns back the player changes Mount made. On every client, the animator's
 * four gun-group flags mirror the ship's fire toggles.
 */
using System.Collections.Generic;
using UnityEngine;

public class controlStation : Activatable
{
	public GameObject user;
	GameObject userCam;
	public bool isActive;
	public shipManager node;
	bool newState;
	public GameObject wheel;
	public Animator a;
	int g1, g2, g3, g4;
	/// <summary>
	/// Set when mounting, so the key press that mounted cannot dismount on the same frame in
	/// Update.
	/// </summary>
	bool activationFrame;

	public shipPart partData;

	public override void Awake()
	{
		base.Awake();
		partData = GetComponent<shipPart>();
		g1 = Animator.StringToHash("g1");
		g2 = Animator.StringToHash("g2");
		g3 = Animator.StringToHash("g3");
		g4 = Animator.StringToHash("g4");// THIS IS NOT SUCH A GOOD IDEA CAUSE THIS MEANS THAT THIS ANIMATOR CAN ONLY HAVE FOUR SPECIAL STATES
		GetComponent<shipPart>().initialize += initProps;
		GetComponent<shipPart>().disablePart += disableSpecial;
	}

	public void initProps()
	{
		// Takes the ship manager from the direct parent, so the station must sit directly under
		// the ship object.
		node = gameObject.transform.parent.gameObject.GetComponent<shipManager>();
		node.sProps.controlStation = gameObject;

		node.sProps.controlStations.Add(this);

		// The wheel is taken to be the first child.
		wheel = gameObject.transform.GetChild(0).gameObject;
	}

	public override string GetNote()
	{
		if (user == null)
		{ 
			return "E: Pilot Airship";
		}
		else
		{
			if (user == playercontrol.localPC)
			{
				return "E: Dismount";
			}
			else
			{
				return "Busy";
			}
		}
	}

	public override void Activate(GameObject activator)
	{
		// Activate changes no local state; it only sends a mount request through the activator's
		// parent.
		activator.transform.parent.GetComponent<commands>().CmdWheelMountRequest(gameObject);
	}

    public override void Deactivate(GameObject activator)
    {
        // Sends the dismount command and then dismounts locally straight away.
        user.GetComponent<commands>().CmdWheelDismount(gameObject, user);
        Dismount();
    }

    public void Mount(GameObject activator)
	{
		
		activationFrame = true;
		userCam = activator.GetComponent<playercontrol>().cam;
		CrosshairManager.crosshair.toggleDot(false);
		user = activator;
		isActive = true;
		user.GetComponent<playercontrol>().movementOverride = true;
		user.GetComponent<playercontrol>().skeleton.GetComponent<Animator>().SetBool("hideArms",true);
		user.GetComponent<playerHP>().resetFallTimer();
		// Seat offset in the station's local space, 0.9 up and 0.75 forward; Update repeats this
		// every frame while mounted.
		user.transform.position = transform.TransformPoint(new Vector3(0, 0.9f, 0.75f));
		user.GetComponent<playercontrol>().newPlat = true;
		userCam.GetComponent<playerBrain>().activePart = gameObject;
		user.GetComponent<playerInventory>().setActiveTool(-1);
		// Ownership of the ship object is requested for the pilot.
		user.GetComponent<playercontrol>().CmdGiveOwnership(node.gameObject);

		
		node.pilot = user;
		// The team is set locally and also sent through a command.
		transform.root.GetComponent<shipManager>().team = user.GetComponent<playerHP>().team;
		user.GetComponent<commands>().CmdSetShipTeam(user.GetComponent<playerHP>().team, transform.root.gameObject);

		// This is a counter, so Dismount must decrement it once for each Mount.
		node.overrideAI++;
	}

	public void Dismount()
	{
		// Deactivate dismounts again after its command did; the second call finds nothing to undo.
		if (!isActive) return;
		// On the server, the local player replaces the stored user, so a host restores its own
		// player and camera.
		if (isServer)
		{
			if (playercontrol.localPC != null)
			{ 
				user = playercontrol.localPC;
				userCam = user.GetComponent<playercontrol>().cam;
			}
		}

		isActive = false;
		CrosshairManager.crosshair.toggleDot(true);
		user.GetComponent<playercontrol>().movementOverride = false;
		user.GetComponent<playercontrol>().skeleton.GetComponent<Animator>().SetBool("hideArms", false);
		userCam.GetComponent<playerBrain>().activePart = null;

		user.GetComponent<playerHP>().resetFallTimer();
		userCam = null;
		user = null;

		node.overrideAI--;
	}

	public void disableSpecial()
	{
		sm.sProps.controlStations.Remove(this);
		// Only the local pilot is dismounted, because Dismount changes local crosshair, camera and
		// movement state.
		if (isActive & user == playercontrol.localPC)
		{
			Dismount();
		}
	}

	void Update()
	{
		// Input is read only on the machine whose local player is the pilot.
		if ((isActive) & (user == playercontrol.localPC))
		{
			user.transform.position = transform.TransformPoint(new Vector3(0, 0.9f, 0.75f));

			// Without the drive HUD flag, no keys are read and no state is sent.
			if ((UI_HUDManager.HUDCanvas.huds & UI_HUDManager.HUDFlags.HUD_drive) > 0)
			{
				// Keys 1 to 4 toggle port, starboard, forward and aft fire.
				if (Input.GetKeyDown(KeyCode.Alpha1))
				{
					newState = true;
					node.firePort = !node.firePort;

				}
				if (Input.GetKeyDown(KeyCode.Alpha2))
				{
					newState = true;
					node.fireStarboard = !node.fireStarboard;

				}
				if (Input.GetKeyDown(KeyCode.Alpha3))
				{
					newState = true;
					node.fireForward = !node.fireForward;

				}
				if (Input.GetKeyDown(KeyCode.Alpha4))
				{
					newState = true;
					node.fireAft = !node.fireAft;

				}

				// W wins over S, D over A and Space over LeftShift; with neither key held, the
				// axis is zero.
				if (Input.GetKey(KeyCode.W))
				{
					Debug.DrawRay(node.transform.position, node.transform.forward * 100, Color.white);

					if (node.fThrust != 1)
					{
						newState = true;
					}
					node.fThrust = node.forwardThrust;
				}
				else
				{
					if (Input.GetKey(KeyCode.S))
					{
						if (node.fThrust != -1)
						{
							newState = true;
						}
						node.fThrust = node.backwardThrust;
					}
					else
					{
						if (node.fThrust != 0)
						{
							newState = true;
						}
						node.fThrust = 0;
					}
				}

				if (Input.GetKey(KeyCode.D))
				{
					if (node.vTurn != 1)
					{
						newState = true;
					}
					node.vTurn = node.yawSpeed;
				}
				else
				{
					if (Input.GetKey(KeyCode.A))
					{
						if (node.vTurn != -1)
						{
							newState = true;
						}
						node.vTurn = -node.yawSpeed;
					}
					else
					{
						if (node.vTurn != 0)
						{
							newState = true;
						}
						node.vTurn = 0;
					}
				}

				if (Input.GetKey(KeyCode.Space))
				{
					if (node.uLift != 1)
					{
						newState = true;
					}
					node.uLift = node.upThrust;
				}
				else
				{
					if (Input.GetKey(KeyCode.LeftShift))
					{
						if (node.uLift != -1)
						{
							newState = true;
						}
						node.uLift = -node.upThrust;
					}
					else
					{
						if (node.uLift != 0)
						{
							newState = true;
						}
						node.uLift = 0;
					}
				}

				// If E or RightControl is pressed while activationFrame is still set, that press
				// is ignored and the flag is cleared, so the mounting press cannot dismount.
				if ((Input.GetKeyDown(KeyCode.E) | Input.GetKeyDown(KeyCode.RightControl)) & activationFrame == false)
				{
					user.GetComponent<commands>().CmdWheelDismount(gameObject, user);
				}
				else
				{
					if (activationFrame)
					{
						activationFrame = false;
					}
				}
				// The control command is sent only on frames where a toggle or an axis changed.
				if (newState)
				{
					playercontrol.localPC.GetComponent<commands>().CmdSendControlState(node.gameObject, node.vTurn, node.fThrust, node.uLift, node.firePort, node.fireStarboard, node.fireAft, node.fireForward);
				}

				newState = false;
			}


		}
		// This runs on every machine, whoever the pilot is.
		a.SetBool(g1, node.firePort);
		a.SetBool(g2, node.fireStarboard);
		a.SetBool(g3, node.fireForward);
		a.SetBool(g4, node.fireAft);
	}

	void LateUpdate()
	{
		// On the server, an active station with no user is reset, and the clients are told to
		// dismount.
		if (isServer &isActive & user == null)
		{
			isActive = false;
			commands.cmds.RpcDismountWheel(gameObject, null);
		}
	}
}
