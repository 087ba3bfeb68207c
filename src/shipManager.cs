/*
 * Flies one networked airship each physics step. After MarkDone, FixedUpdate runs the timers, sets
 * propeller and rudder targets from the synced helm values, fires the fixed cannon groups, sums
 * the pressure draws into efficiency, and then applies lift, thrust, ballast, rudder drag, the
 * altitude cap and the border push, in that order. The helpers share the part lists in sProps and
 * the efficiency computed earlier in the same step. Team changes update the map blip, part colours
 * and the game's team bookkeeping; CheckIfDisabled keeps a set of flag bits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The [NetworkSettings] attribute limits this behaviour's sync updates to one every 0.02 s, so
/// SyncVar fields reach clients at that rate at most.
/// </summary>
[NetworkSettings(sendInterval = 0.02f)]
public class shipManager : NetworkBehaviour
{
    /// <summary>
    /// Each subscriber returns its current pressure draw; SumAllPressureDraws adds up the results
    /// every physics step.
    /// </summary>
    public delegate int GetPressureDraw();

    public bool justForShow;
    public int overrideAI;
    public bool isAI;

    public GameObject autoCaptainModule;
    public GameObject turretAIModule;

    public GameObject prefab;
    public int victoryPoints = 0;
    public GameObject pilot;
    public float teamSwapTimer;

    public Rigidbody rb;
    public int totalLift;
    public int BalCt;

    //ai helpers
    [SerializeField] private float ssMaxCooldown = 30f;
    private float ssCooldown = 0f;
    public int smokeScreenCount;

    /// <summary>
    /// Setting true drops smoke only when the cooldown has run out. The new cooldown is the maximum
    /// plus the current value, which is zero or below, so overshoot carries over. For example, a
    /// value of -0.1 with a 30 s maximum gives 29.9. The first smokeScreenCount*4 engines drop
    /// smoke.
    /// </summary>
    public bool smokeScreen
    {
        get
        {
            return false;
        }
        set
        {
            if ((ssCooldown <= 0 )& value)
            {
                ssCooldown = ssMaxCooldown + ssCooldown;
                int i = 0;
                foreach (engine eng in sProps.engines)
                {
                    if (i < smokeScreenCount * 4)
                    {
                        eng.DropSmokeScreen();
                        i++;
                    }
                    else
                        break;
                }
            }
        }
    }


    //ship properties
    public Vector3 vCoR;
    public int pressureMax;
    public int pressureReq;

    public float passMass;
    private float turnTime;


    public Vector3 CoL;
    public Vector3 CoFT;
    public float fThrustForce;
    /// <summary>
    /// The [SyncVar] helm inputs fThrust, vTurn and uLift are replicated from the server.
    /// spinProps, turnRudds and ballastLift read them as roughly -1..1.
    /// </summary>
    [SyncVar] public float fThrust;
    [SyncVar] public float vTurn;
    [SyncVar] public float uLift;
    // What the helm's keys set fThrust, vTurn and uLift to (controlStation).
    public float forwardThrust = 1, backwardThrust = -1, yawSpeed = 1, upThrust = 1;
    public float efficiency;
    private float altMod = 100;
    private float altSoftCap = 150;

    private Vector3 bonusVelocity = Vector3.zero;
    [SerializeField] private float borderControlGain;

    /// <summary>
    /// While a flag is set, fireFixedCannons keeps every cannon in that group active. When it is
    /// cleared, the group is deactivated.
    /// </summary>
    [SyncVar] public bool firePort;
    [SyncVar] public bool fireStarboard;
    [SyncVar] public bool fireAft;
    [SyncVar] public bool fireForward;
    private float qthrust;
    private Vector3 sThrustTorque;
    private float sThrustForce;
    private float absAvgSpd;
    /// <summary>
    /// Used as (MaxAngularV - velFactor) in thrust, so torque from a propeller shrinks as the
    /// ship's rotation already moves that propeller along its thrust direction.
    /// </summary>
    [SerializeField] private float MaxAngularV = 20;

    [SerializeField] private Vector3 centerOfThrust;

    public shipProps sProps;
    public AutoPilot aiBrain;

    public float rammingCD;

    public AudioSource creek;
    public AudioSource engineHuff;
    public AudioSource propSpin;

    public WeaponAudio[] WeaponAudios;

    /// <summary>
    /// pressureDrawFunctions caches the invocation list of getPressureDraw and is rebuilt on each
    /// subscribe or unsubscribe, so each step iterates a stored array.
    /// </summary>
    private GetPressureDraw getPressureDraw;
    private Delegate[] pressureDrawFunctions;

    public disabledStatus shipState;
    private int desiredPower;
    /// <summary>
    /// Scales rudder torque per local axis. Yaw (y) passes at full strength, while pitch and roll
    /// are cut to a quarter.
    /// </summary>
    private Vector3 rudderSwayReduction = new Vector3(0.25f, 1, 0.25f);

    private void Awake()
    {
        sProps = gameObject.GetComponent<shipProps>();
        rb = gameObject.GetComponent<Rigidbody>();
        sProps.blipRend.color = GMData.GMDataScript.blueTeamColor;
        // The blip starts blue and shows only on clients. Start and the team setter then recolour
        // it or hide it for other teams.
        sProps.blip.SetActive(!isServer);
    }
    private void Start()
    {
        // Display-only ships skip registration, team setup and the HUD.
        if (justForShow)
            return;

        pressureReq = 0;
        if (isAI)
        {
            sProps.TeamColoredParts = GetComponentsInChildren<TeamColoredPart>();
            // Assigning team to itself still runs the setter's loop that recolours the team parts
            // just collected.
            team = team;
            aiBrain.FindGains();
        }
        // On a client, the blip is shown in the team colour only when the local player is on this
        // ship's team. The server and players on other teams hide it.
        if (!isServer && playercontrol.localPC.GetComponent<playerHP>().team == team)
        {
            sProps.blip.SetActive(true);
            sProps.blipRend.color = (team == 0 ? GMData.GMDataScript.blueTeamColor : GMData.GMDataScript.redTeamColor);
        }
        else
            sProps.blip.SetActive(false);

        GMData.GMDataScript.allAirships.Add(gameObject);

        if (playercontrol.localPC != null)
            UI_HUDManager.HUDCanvas.RedrawVictoryHUD();
    }
    public int team
    {
        get { return _team; }
        set
        {

            // Blip, server swap timer and team bookkeeping change only on a real change. The part
            // recolouring below runs on every assignment.
            if (_team != value)
            {
                _team = value;
                if (!isServer && playercontrol.localPC.GetComponent<playerHP>().team == team)
                {
                    sProps.blip.SetActive(true);
                    sProps.blipRend.color = (team == 0 ? GMData.GMDataScript.blueTeamColor : GMData.GMDataScript.redTeamColor);
                }
                else
                    sProps.blip.SetActive(false);
                if (isServer)
                {
                    // A 30 s countdown, decremented in FixedUpdate.
                    teamSwapTimer = 30;
                }
                GMData.GMDataScript.ChangeShipTeam(this, value);
            }
            foreach( TeamColoredPart sp in sProps.TeamColoredParts)
            {
                sp.SwapTeam(value);
            }

        }
    }
    private int _team = -1;
    /// <summary>
    /// FixedUpdate does nothing until this runs, so no forces act while the ship is still being put
    /// together.
    /// </summary>
    public void MarkDone(){
				this.done = true;
			}
    /// <summary>
    /// When the root count reaches zero, the body stops being kinematic and falls under gravity.
    /// </summary>
    public void decreaseRootCt()
    {
        sProps.rootCt--;
        if (sProps.rootCt <= 0)
        {
            rb.isKinematic = false;
            rb.useGravity = true;
        }
    }

    /// <summary>
    /// Runs on clients: hides the ship at once, disables every part still alive, and destroys the
    /// object 3.5 s later.
    /// </summary>
    [ClientRpc] public void RpcDestroyShip()
    {
        gameObject.SetActive(false);
        foreach (shipPart sp in sProps.parts)
        {
            if (sp.alive)
            {
                sp.disablePart();
            }
        }
        Destroy(gameObject, 3.5f);
    }
    private void OnDestroy()
    {
        if (GMData.GMDataScript != null)
        {
            // Asks the game data to rescan ship states after this ship is gone.
            GMData.GMDataScript.checkForDisabled = true;
        }
    }

    private bool done = false;
    void FixedUpdate()
    {
				if (!done) {
					return;
				}
        //timers
        if (rammingCD > 0)
        {
            rammingCD -= Time.fixedDeltaTime;
        }

        if (teamSwapTimer > 0)
        {
            teamSwapTimer -= Time.fixedDeltaTime;
        }

        spinProps();

        turnRudds();

        fireFixedCannons();

        calcPresReq();

        // Efficiency is the fraction of pressure demand that can be met, capped at 1. For example,
        // 60 supplied against 120 demanded gives 0.5. With zero demand and positive supply, the
        // float division gives infinity, which clamps to 1. With no supply, efficiency is 0.
        if (pressureMax > 0)
            efficiency = Mathf.Clamp01((float)pressureMax / (float)pressureReq);
        else
            efficiency = 0f;

        if (ssCooldown > 0)
        {
            // Smoke recharge slows with low pressure; at efficiency 0 the cooldown stops.
            ssCooldown =ssCooldown- Time.fixedDeltaTime * efficiency;
        }
        lift();
        thrust();
        ballastLift();
        control();
        limitAltitude();
        ConfineToBorders();
    }

    private void ConfineToBorders()
    {
        // The push is zero inside ±510 on each axis and grows linearly beyond it, back toward the
        // edge. For example, x = 520 gives (0 + (510-520)) * gain = -10 * gain. Multiplying by
        // mass makes it an acceleration the same for every ship.
        bonusVelocity.x = (Mathf.Clamp(-510 - transform.position.x, 0, float.PositiveInfinity) + Mathf.Clamp(510 - transform.position.x, float.NegativeInfinity, 0)) * borderControlGain;
        bonusVelocity.z = (Mathf.Clamp(-510 - transform.position.z, 0, float.PositiveInfinity) + Mathf.Clamp(510 - transform.position.z, float.NegativeInfinity, 0)) * borderControlGain;
        rb.AddForce(bonusVelocity * rb.mass);
    }

    private void limitAltitude()
    {
        // Positive below height 150 and negative above it. Only the negative part is used below,
        // so this only pulls the ship down once it is above 150.
        float liftFromAlt = altMod * (altSoftCap - transform.position.y);
        float newLiftForces = 0;
        foreach (ballast bal in sProps.uThrustParts)
        {
            // Each ballast adds its share; at y = 160 a ballast with lift 75 adds
            // 100*(150-160)*75/75 = -1000.
            newLiftForces += Mathf.Clamp(liftFromAlt * bal.lift / 75f, float.NegativeInfinity, 0);
        }
        rb.AddForce(new Vector3(0, newLiftForces, 0));
    }

    private void ballastLift()
    {
        float netAccel = 0;
        Vector3 avgPos = Vector3.zero;
        float factor = 1f;
	      float lift;
        foreach (ballast bal in sProps.uThrustParts)
        {
            // Health factor: full strength at half health or more, then linear down to zero. For
            // example, hp 30 of maxHp 100 gives 0.6.
            factor = Mathf.Clamp01(2 * bal.partData.hp / bal.partData.props.maxHp);
						// Proportional control toward a vertical speed of 15*uLift. Rising faster
						// than that target gives negative lift, which pushes down.
						lift = efficiency * bal.lift * (15*Mathf.Clamp(uLift,-1,1) - rb.velocity.y) * factor;
            netAccel += lift;

            // This is a running weighted mean of ballast positions, weighted by lift. The guard
            // skips the division while the total is still zero.
            if (netAccel != 0)
            {
                avgPos += ((bal.transform.localPosition + bal.transform.localRotation * bal.partData.props.COMOff - avgPos) * lift) / netAccel;
            }
        }

        // Horizontal offset of the lift centre from the centre of mass, given a dead zone: offsets
        // under 6 units are ignored and longer ones are shortened by 6. For example, (8, 0)
        // becomes (2, 0).
        Vector2 avgPosXZ = new Vector2(avgPos.x - rb.centerOfMass.x, avgPos.z - rb.centerOfMass.z);

        if (avgPosXZ.magnitude < 6)
        {
            avgPosXZ = Vector2.zero;
        }
        else
        {
            avgPosXZ -= 6 * avgPosXZ.normalized;
        }


        // If totalLift does not exceed mass*10, upward ballast force is capped at the remaining
        // gap. If it does exceed mass*10, only the cap is removed.
        netAccel = Mathf.Clamp(netAccel, float.NegativeInfinity, (totalLift > rb.mass * 10) ? float.PositiveInfinity :  rb.mass * 10 - totalLift);
        if (netAccel != 0)
        {
            rb.AddForceAtPosition(Vector3.up * netAccel, transform.TransformPoint(new Vector3(avgPosXZ.x + rb.centerOfMass.x, avgPos.y, avgPosXZ.y + rb.centerOfMass.z)));
			}
    }

    /// <summary>
    /// Static lift applied 1 unit above the lift centre's height. When total lift exceeds mass*10,
    /// exactly the gravity force is applied; when it is positive but lower, totalLift itself is
    /// applied. With zero or negative totalLift, no force is applied.
    /// </summary>
    private void lift()
    {
        Vector2 _CoL = new Vector2(CoL.x - rb.centerOfMass.x, CoL.z - rb.centerOfMass.z);
        if (_CoL.magnitude < 6)
        {
            _CoL = Vector2.zero;
        }
        else
        {
            _CoL -= 6 * _CoL.normalized;
        }

        if (totalLift > rb.mass * 10)
        {
            rb.AddForceAtPosition(new Vector3(0, -rb.mass * Physics.gravity.y, 0), transform.TransformPoint(new Vector3(_CoL.x + rb.centerOfMass.x, CoL.y + 1, _CoL.y + rb.centerOfMass.z)));
        }else if (totalLift > 0)
            rb.AddForceAtPosition(new Vector3(0, totalLift, 0), transform.TransformPoint(new Vector3(_CoL.x + rb.centerOfMass.x, CoL.y + 1, _CoL.y + rb.centerOfMass.z)));
    }

    private void thrust()
    {
        fThrustForce = 0;
        sThrustForce = 0;
        sThrustTorque = Vector3.zero;
        Vector3 firstOrderFThrustTorque = Vector3.zero;
        centerOfThrust = Vector3.zero;
        absAvgSpd = 0;
        float velFactor;
        float totalThrust = 0;
        float propQuality;
        foreach (propellor thruster in sProps.thrustParts)
        {
            // absAvgSpd is actually the largest |speedMod/150| among propellers not flagged
            // excludeAudio. It drives the propeller sound below.
            absAvgSpd = Mathf.Max(Math.Abs(thruster.speedMod / 150f) * (thruster.excludeAudio ? 0 : 1), absAvgSpd);
            switch (thruster.sideMode)
            {
                // Mode 0 propellers push along local forward.
                case 0:
                    propQuality = thruster.speedMod / 150f * thruster.partData.props.thrust;
                    // Thrust falls linearly to zero at a local forward speed of 20, whichever way
                    // the ship moves, and turns negative beyond it.
                    qthrust = (20f - Mathf.Abs(transform.InverseTransformDirection(rb.velocity).z)) * propQuality;
                    velFactor = Vector3.Cross(Vector3.Scale(transform.InverseTransformDirection(rb.angularVelocity), Vector3.up + Vector3.right), thruster.transform.localPosition + thruster.transform.localRotation * thruster.thrustOff - rb.centerOfMass).z * Mathf.Sign(propQuality);
                    fThrustForce += qthrust;
                    totalThrust += Mathf.Abs(qthrust);
                    if (totalThrust != 0)
                    {
                        // Running mean of propeller positions relative to the centre of mass,
                        // weighted by |thrust|. The guard skips it while total thrust is still
                        // zero.
                        centerOfThrust += Mathf.Abs(qthrust) / totalThrust * (-rb.centerOfMass + thruster.transform.localPosition + thruster.transform.localRotation * thruster.thrustOff - centerOfThrust);
                    }

                    firstOrderFThrustTorque += Vector3.Cross((thruster.transform.localPosition + thruster.transform.localRotation * thruster.thrustOff) - rb.centerOfMass, Vector3.forward * propQuality * (MaxAngularV - velFactor));

                    break;
                // Mode 1 propellers push sideways along local x. Their torque is what yaws the
                // ship.
                case 1:
                    propQuality = thruster.speedMod / 150f * thruster.partData.props.thrust;
                    qthrust = propQuality * (20f - Mathf.Abs(transform.InverseTransformDirection(rb.velocity).x));
                    velFactor = Vector3.Cross(Vector3.Scale(transform.InverseTransformDirection(rb.angularVelocity), Vector3.up + Vector3.forward), thruster.transform.localPosition + thruster.transform.localRotation * thruster.thrustOff - rb.centerOfMass).x * Mathf.Sign(propQuality);
                    sThrustForce += qthrust;
                    sThrustTorque += Vector3.Cross((thruster.transform.localPosition + thruster.transform.localRotation * thruster.thrustOff) - rb.centerOfMass, Vector3.right * propQuality) * (MaxAngularV - velFactor);

                    break;
            }
        }
        //effect
        propSpin.volume = absAvgSpd / 1.5f + 0.1f;
        propSpin.pitch = absAvgSpd;
        rb.AddRelativeForce(new Vector3(sThrustForce * efficiency, 0, efficiency * fThrustForce));
        // Pitch from forward thrust is kept only when the thrust centre sits more than 5 units
        // above or below the centre of mass. The factor is (|y|-5) capped at 1, with the sign
        // opposite to y. For example, y = 5.5 gives -0.5.
        firstOrderFThrustTorque.x = Mathf.Clamp(Mathf.Clamp(Mathf.Abs(centerOfThrust.y) - 5, 0, float.PositiveInfinity) * -Mathf.Sign(centerOfThrust.y), -1, 1) * firstOrderFThrustTorque.x;
        // Forces and torques both scale with efficiency; torque is further damped by 0.15.
        rb.AddRelativeTorque(efficiency * (firstOrderFThrustTorque + sThrustTorque) * 0.15f);
    }

    private void control()
    {
        GameObject rudderObject;
        Vector3 controlsPointVelocity, rudderAirForce, rudderTorque;
        float rudderHp;
        foreach (rudder ruddComponent in sProps.vRudders)
        {
            rudderObject = ruddComponent.rudd;
            // The world velocity at the rudder's thrust point: the ship's linear velocity plus the
            // angular velocity crossed with the lever arm.
            controlsPointVelocity = Vector3.Cross(rb.angularVelocity, ruddComponent.rudd.transform.TransformPoint(ruddComponent.partData.props.thrustOff) - transform.TransformPoint(rb.centerOfMass)) + rb.velocity;

            rudderHp = Mathf.Clamp01(2 * ruddComponent.partData.hp / ruddComponent.partData.props.maxHp);
            // Drag opposes only the velocity component across the rudder's plane (its right axis),
            // scaled by rudder strength and the same half-health factor used for ballasts.
            rudderAirForce = -Vector3.Project(controlsPointVelocity, rudderObject.transform.right) * ruddComponent.force * rudderHp;
            rudderAirForce = transform.InverseTransformDirection(rudderAirForce);

            rb.AddRelativeForce(rudderAirForce);

            rudderTorque = Vector3.Cross((ruddComponent.transform.localRotation * ruddComponent.partData.props.thrustOff + ruddComponent.transform.localPosition - rb.centerOfMass), rudderAirForce);
            rb.AddRelativeTorque(Vector3.Scale(rudderTorque, rudderSwayReduction));
        }
    }
    /// <summary>
    /// Each of the four groups follows its synced flag every step. While a flag is set, every
    /// cannon in the group is marked active; otherwise any active one is switched off.
    /// </summary>
    private void fireFixedCannons()
    {
        if (firePort)
        {
            foreach (shipPart can in sProps.portsideCannons)
            {
                fireCannon(can);
            }
        }
        else
        {
            foreach (shipPart can in sProps.portsideCannons)
            {
                if (can.active)
                {
                    can.active = false;
                }
            }
        }
        if (fireStarboard)
        {
            foreach (shipPart can in sProps.starboardCannons)
            {
                fireCannon(can);
            }
        }
        else
        {
            foreach (shipPart can in sProps.starboardCannons)
            {
                if (can.active)
                {
                    can.active = false;
                }
            }
        }
        if (fireAft)
        {
            foreach (shipPart can in sProps.aftCannons)
            {
                fireCannon(can);
            }
        }
        else
        {
            foreach (shipPart can in sProps.aftCannons)
            {
                if (can.active)
                {
                    can.active = false;
                }
            }
        }
        if (fireForward)
        {
            foreach (shipPart can in sProps.forwardCannons)
            {
                fireCannon(can);
            }
        }
        else
        {
            foreach (shipPart can in sProps.forwardCannons)
            {
                if (can.active)
                {
                    can.active = false;
                }
            }
        }
    }

    private void fireCannon(shipPart cannon)
    {
        cannon.active = true;
    }

    /// <summary>
    /// Subscribers are added to the multicast delegate, and the cached list is refreshed.
    /// </summary>
    public void SubscribeDraw(GetPressureDraw sub)
    {
        getPressureDraw += sub;
        pressureDrawFunctions = getPressureDraw.GetInvocationList();
    }

    public void UnsubscribeDraw(GetPressureDraw sub)
    {
        try
        {
            getPressureDraw -= sub;
            if (getPressureDraw != null)
            {
                pressureDrawFunctions = getPressureDraw.GetInvocationList();
            }
            else
            {
                // Removing the last subscriber leaves the delegate null, so the cached list is not
                // rebuilt. SumAllPressureDraws then skips it.
                print("null delegate");
            }
        }
        catch
        {
            print("unsubscribe error");
        }
    }

    private int SumAllPressureDraws()
    {
        int total = 0;
        
        if (getPressureDraw != null)
        {
            foreach (GetPressureDraw drawSum in pressureDrawFunctions)
            {
                total += drawSum();
            }
        }

        // An active smoke screen cooldown costs a flat 100 pressure.
        total += ssCooldown >0 ? 100 :0;

        return total;
    }

    private void calcPresReq()
    {
        pressureReq = SumAllPressureDraws();
    }

    private int calcWeaponPressure(shipPart weapon)
    {
        int tempReq = 0;
        //if target is visible
        if (weapon.GetComponent<fixedCannon>() && !weapon.GetComponent<fixedCannon>().cloaded)
        {
            tempReq += weapon.props.pressureDraw;
        }
        return tempReq;
    }

    /// <summary>
    /// Converts a position given relative to the centre of mass, in ship space, to world space.
    /// </summary>
    public Vector3 GetWorldCOM(Vector3 localOffset)
    {
        return transform.TransformPoint(rb.centerOfMass + localOffset);
    }

    public void CheckIfDisabled()
    {
        disabledStatus temp = shipState;
        // Each condition sets or clears its own flag bit, leaving the others. Grounded means total
        // lift below mass*10; pressureless means no pressure supply; clipped means no propellers.
        // The disarmed bit is not changed here.
        if (totalLift < rb.mass*10)
        {
            shipState = shipState | disabledStatus.grounded;
        }
        else
        {
            shipState = shipState & (~disabledStatus.grounded);
        }
        if (pressureMax <= 0)
        {
            shipState = shipState | disabledStatus.pressureless;
        }
        else
        {
            shipState = shipState & (~disabledStatus.pressureless);
        }
        if (sProps.thrustParts.Count <= 0)
        {
            shipState = shipState | disabledStatus.clipped;
        }
        else
        {
            shipState = shipState & (~disabledStatus.clipped);
        }
	// Only a change in the flags asks the game data to rescan.
	if( temp != shipState)
	{
		GMData.GMDataScript.checkForDisabled = true;
	}
    }
    /// <summary>
    /// Bit flags, combined with | and &amp;, so several states can hold at once.
    /// </summary>
    public enum disabledStatus
    {
        none = 0,
        grounded = 2,
        pressureless = 4,
        clipped = 8,
        disarmed = 16,
    }

    /// <summary>
    /// add components when finished with initialization
    /// </summary>
    public void finalize()
    {
        // Captures the inertia tensor once the parts are assembled.
        sProps.moi = rb.inertiaTensor;
        sProps.TeamColoredParts = GetComponentsInChildren<TeamColoredPart>();
        team = team;
        if (isAI)
        {
            foreach (GameObject weapon in sProps.weapons)
            {
                // AI ships get a turret AI module parented to each weapon, at zero local position
                // and rotation.
                GameObject AIModule = Instantiate(turretAIModule, weapon.transform);
                AIModule.transform.localPosition = Vector3.zero;
                AIModule.transform.localRotation = Quaternion.identity;
            }
        }
        
    }

    private void turnRudds()
    {
        // Target angle is 15 degrees per unit of vTurn, tripled to 45 when there is no forward
        // thrust. turnTime moves toward it by at most 1/3 per step and sets the helm wheel's
        // rotation.
        float ruddTurnAngle = 45f * vTurn / 3;

        if (fThrust == 0)
        {
            ruddTurnAngle *= 3;
        }

        if (turnTime > ruddTurnAngle)
        {
            turnTime -= Mathf.Clamp01(turnTime - ruddTurnAngle) / 3f;
        }
        else if (turnTime < ruddTurnAngle)
        {
            turnTime += Mathf.Clamp01(ruddTurnAngle - turnTime) / 3f;
        }


        foreach (rudder rud in sProps.vRudders)
        {
            // When there is no forward thrust, rudders forward of the ship's middle (z > 0) turn
            // the other way, so bow and stern rudders work together while turning in place.
            ruddTurnAngle = 45f * vTurn / 3 * ((rud.transform.localPosition.z > 0f & fThrust == 0) ? -1 : 1);

            if (fThrust == 0)
            {
                ruddTurnAngle *=3;
            }


            if (rud.turnTime > ruddTurnAngle)
            {
                // Each rudder's own angle moves toward its target by at most 1 degree per step.
                rud.turnTime -= Mathf.Clamp01(rud.turnTime - ruddTurnAngle);
            }
            else if (rud.turnTime < ruddTurnAngle)
            {
                rud.turnTime += Mathf.Clamp01(ruddTurnAngle - rud.turnTime);
            }

            switch (rud.sideMode){
                case 0:
                // The animator parameter is the angle over 45, scaled by efficiency and the
                // rudder's own multiplier.
                rud.a.SetFloat(rud.turnHash, efficiency*rud.turnTime/45*rud.turnMod);
                    break;
                case 1:
                    // Mode 1 rudders deflect only to one side, chosen by upMod and which side of
                    // the ship they sit on. The clamp keeps the angle within 0..45 or -45..0.
                    if (rud.upMod * rud.transform.localPosition.x > 0)
                        rud.a.SetFloat(rud.turnHash, efficiency*Mathf.Clamp(rud.turnTime, 0, 45) / 45 * rud.turnMod * Mathf.Sign(rud.transform.localPosition.x));
                    else
                        rud.a.SetFloat(rud.turnHash, efficiency*Mathf.Clamp(rud.turnTime, -45, 0) / 45 * rud.turnMod * Mathf.Sign(rud.transform.localPosition.x));
                    break;
                case 2:
                    break;
            }
        }

        foreach(controlStation cs in sProps.controlStations)
        {
            cs.transform.GetChild(0).localRotation = Quaternion.identity;
            // Resets the first child, then rotates it 7.5 degrees about z per degree of turnTime.
            cs.transform.GetChild(0).transform.Rotate(new Vector3(0f,0f, 30*turnTime/4));
        }
    }

    private void spinProps()
    {
        float partQuality;
        foreach (propellor prop in sProps.thrustParts)
        {
            partQuality = Mathf.Clamp01(2 * prop.partData.hp / prop.partData.props.maxHp);
            switch(prop.sideMode){
                case 0: //ywf fThrust
                    // speedMod target is 150 at full thrust, scaled by efficiency and health.
                    desiredPower = (int)(150 * fThrust*efficiency*partQuality);
                    // When forward thrust is near zero, propellers more than 0.5 off centre get
                    // opposite signs from vTurn, left positive and right negative, to turn in
                    // place. Centre propellers stop.
                    if (fThrust < .01f & fThrust > -.01f)
                    {
                        if (Math.Abs(prop.transform.localPosition.x) > .5f)
                        {
                            desiredPower = (int)(150 * vTurn*efficiency);
                            if (prop.transform.localPosition.x > 0)
                            {
                                desiredPower *= -1;
                            }
                        }
                        else
                        {
                            desiredPower = 0;
                        }
                    }

                    // speedMod moves toward the target by at most 2 per physics step, so spin-up
                    // from 0 to 150 takes 75 steps.
                    prop.speedMod += Mathf.Clamp(desiredPower - prop.speedMod, -2, 2);
                    break;

                case 1: //xwy vTurn
                    desiredPower = (int)(150 * vTurn*efficiency*partQuality);
                    // Side propellers behind the middle (z < 0) push the opposite way from those
                    // in front, so together they yaw the ship.
                    if(prop.transform.localPosition.z < 0)
                    {
                        desiredPower *= -1;
                    }
                    prop.speedMod += Mathf.Clamp(desiredPower-prop.speedMod, -2, 2);
                    break;
            }
        }
    }

    /// <summary>
    /// Merges child meshes into one new mesh on this object. Each child's renderer that is merged
    /// is disabled.
    /// </summary>
    public void Condense()
    {
        MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
        List<CombineInstance> combine = new List<CombineInstance>();

        CombineInstance temp;

        int meshes = 0;
        int tris = 0;
        int verts = 0;


        foreach (MeshFilter mesh in meshFilters)
        {
            // Vertices are counted once per submesh, since every submesh below becomes its own
            // combine entry with the full vertex set.
            verts += mesh.sharedMesh.vertices.Length * mesh.sharedMesh.subMeshCount;
            for (int i = 0; i < mesh.sharedMesh.subMeshCount; i++)
                tris += mesh.sharedMesh.GetTriangles(i).Length;

            //keep within limits
            if (tris > 180000 | verts > 65536)
                break;

            //add
            for (int submesh = 0; submesh < mesh.sharedMesh.subMeshCount; submesh++)
            {
                temp = new CombineInstance();
                temp.mesh = mesh.sharedMesh;
                // Each entry uses the child's local-to-world matrix.
                temp.transform = mesh.transform.localToWorldMatrix;
                temp.subMeshIndex = submesh;
                combine.Add(temp);
            }

            //deactivate
            mesh.GetComponent<Renderer>().enabled = false;

            //increment
            meshes++;
        }

        //generate final mesh
        MeshFilter comMesh = gameObject.AddComponent<MeshFilter>();
        comMesh.mesh = new Mesh();
        comMesh.mesh.CombineMeshes(combine.ToArray());
        gameObject.AddComponent<MeshRenderer>();
    }
}

/// <summary>
/// [Serializable] lets Unity store and edit it, so WeaponAudios appears in the inspector as a list
/// of audio source arrays.
/// </summary>
[Serializable]
public class WeaponAudio
{
    public AudioSource[] audios;
}
