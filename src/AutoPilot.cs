/*
 * Steers an airship on the server: each physics step, once the match has started and
 * shipManager.overrideAI is 0, it either follows an enemy ship or travels to desiredPosition, and
 * writes throttle (fThrust), turn (vTurn) and lift (uLift) commands into the shipManager. Targets
 * are chosen by scoring the airships listed in GMData. Destination paths come straight from
 * NavNet, while a ship to follow is requested by adding this component to NavNetManager's
 * pathQueue. Each step runs CalculateErrors and then moveToPoint, which chooses between thrust,
 * rudder steering, turning in place and a direct push, and always adjusts height. positionQueue is
 * walked from its last index down to 0 by CycleQueue, with subDest holding the current waypoint.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class AutoPilot : MonoBehaviour 
{
    /// <summary>
    /// Cached from NetworkServer.active in Start; while false, FixedUpdate issues no commands.
    /// </summary>
    bool onServer;
    
    //ORDERS
    //let the ship know what to do
    public bool travelToDest;
    /// <summary>
    /// FixedUpdate checks followShip before travelToDest, so following wins when both are set.
    /// </summary>
    public bool followShip;

    private GameObject _shipToFollow;
    /// <summary>
    /// Setting a ship also turns on followShip, clears noMoreEnemies and recomputes berth. Setting
    /// null turns followShip off. Both the target and the managed ship must carry shipProps.
    /// </summary>
    public GameObject shipToFollow 
    {
        get { return _shipToFollow; }
        set 
        {
            _shipToFollow = value;
            if (value != null)
            {
                // Example: a 40-long target and a 60-long ship give 20 + 30 + 10 = 60; the ship
                // then circles at 90 and switches to path following beyond 120 horizontal units.
                berth = value.GetComponent<shipProps>().length / 2 + shipToManage.GetComponent<shipProps>().length / 2 + 10;
                followShip = true;
                noMoreEnemies = false;
            }
            else 
            {
                followShip = false;
            }
            
            
        }
    }

    //used to track the distance to wants to keep when following a ship;
    //float berth is the follow distance
    float berth;

    /// <summary>
    /// Both this and sProps are read from the root object in Start.
    /// </summary>
    shipManager shipToManage;
    shipProps sProps;


    //HOLD VARIABLES AND STUFF
    public Vector3 desiredPosition;
    public Vector3 desiredRotationPoint;
    /// <summary>
    /// posError is target minus ship position; lastPosUnset makes the first CalculateErrors report
    /// zero error velocity instead of a jump from Vector3.zero.
    /// </summary>
    Vector3 posError;
    Vector3 lastPosError = Vector3.zero;
    bool lastPosUnset = true;

    /// <summary>
    /// One-shot request flags, handled and cleared at the end of FixedUpdate.
    /// </summary>
    public bool goToNewDest;
    public bool findNewTarget;

    /// <summary>
    /// Waypoint currently steered to, taken from positionQueue.
    /// </summary>
    public Vector3 subDest;
    Vector3 posErrorVelocity;

    //random things
    Rigidbody rb;

    float turnModP;
    float turnModV;
    float angleError;
    float rotationAngleError; 

    Vector3 flatError;
    Vector3 flatForward;

    /// <summary>
    /// Scales the direct force that cheat applies near the goal.
    /// </summary>
    public float cheatKP;

    //PID gains
    public float rTurnPGain;
    public float rTurnDGain;
    public float turnPGain = 0.1f;
    public float turnDGain = 5;
    public float liftKP;
    public float liftKD;
    public float thrustKP;
    public float thrustKD;

    /// <summary>
    /// Counts calls to matchDestinationHeight; the ground raycast runs on each fifth call.
    /// </summary>
    private int elevationTimer = 5;

    public Transform destinationTran;
    bool noMoreEnemies;

    //Start Gains
    public float rTurnPGainStart;
    public float rTurnDMult;
    public float turnPGainStart;
    public float turnDMult;
    public float thrustPGainStart;
    public float thrustDMult;
    public float liftPGainStart;
    public float liftDMult;

    //NAV NET STUFF
    public Vector3[] positionQueue;
    /// <summary>
    /// Index of the current waypoint; waypoints are used from the highest index down, so index 0 is
    /// the last stop.
    /// </summary>
    public int queuePos;
    /// <summary>
    /// Seconds since the last target rescan; FixedUpdate rescans every 3 seconds.
    /// </summary>
    float pathingTimer;
    public Vector3 startPos;
    public Vector3 endPos;
    /// <summary>
    /// While set, FindPathToShip adds nothing more to the NavNetManager queue.
    /// </summary>
    public bool waitingForPath;

    bool hit;

    /// <summary>
    /// Ship position when the current waypoint was taken; steerWithRudders follows the line from
    /// here to that waypoint.
    /// </summary>
    Vector3 stepStartPoint;
    /// <summary>
    /// Label of the current behaviour: "move to", "circle" or "braking".
    /// </summary>
    public string strat;
    float stratTimer;

    void Start() 
    {
        // Registers itself as the ship's aiBrain.
        shipToManage = transform.root.GetComponent<shipManager>();
        shipToManage.aiBrain = this;
        sProps = transform.root.GetComponent<shipProps>();

        rb = shipToManage.GetComponent<Rigidbody>();

        onServer = NetworkServer.active;


        // Random offsets spread the 3-second rescan and the fifth-step raycast across ships.
        pathingTimer += Random.Range(0, 3);
        elevationTimer += Random.Range(0, 5);
        // Picks a first target right away; if an enemy is found, the shipToFollow setter turns
        // following on.
        SetNewShipToFollow(null);
    }

    Vector3 flatPerp = Vector3.zero;

    /// <summary>
    /// Length of the projected forward vector in circleTarget; only its direction affects the angle
    /// test.
    /// </summary>
    float lead = 30;

    /// <summary>
    /// Each P gain is the start value divided by the actuator's strength and multiplied by drag, so
    /// stronger rudders or propellers get smaller gains; each D gain is P times its multiplier.
    /// Example: rTurnPGainStart 2, rudderTorque 100, angularDrag 5 give 0.1, and rTurnDMult 3 gives
    /// 0.3.
    /// </summary>
    public void FindGains()
    {
        // Lets FindGains run before Start has filled these fields.
        if(shipToManage == null)
        {
            shipToManage = transform.root.GetComponent<shipManager>();
            rb = shipToManage.GetComponent<Rigidbody>();
        }

        rTurnPGain = rTurnPGainStart/shipToManage.sProps.rudderTorque * rb.angularDrag;
        rTurnDGain = rTurnPGain * rTurnDMult;

        turnPGain = turnPGainStart/shipToManage.sProps.PropellorTorque * rb.angularDrag;
        turnDGain = turnPGain * turnDMult;

        thrustKP = thrustPGainStart/shipToManage.sProps.PropellorThrust * rb.drag;
        thrustKD = thrustKP * thrustDMult;

        liftKP = liftPGainStart/shipToManage.sProps.ballastThrust * rb.drag;
        liftKD = liftKP * liftDMult;
    }

    public void CopyGains(AutoPilot a)
    { 
        //copies gains from A to this. used when collecting stats;
        turnPGain = a.turnPGain;
        turnDGain = a.turnDGain;
        rTurnPGain = a.rTurnPGain;
        rTurnDGain = a.rTurnDGain;
        liftKP = a.liftKP;
        liftKD = a.liftKD;
        thrustKP = a.thrustKP;
        thrustKD = a.thrustKD;
    }


    void FixedUpdate()
    {
        // Non-short-circuit & evaluates all three conditions every step.
        if(onServer & GMData.GMDataScript.matchStarted & shipToManage.overrideAI == 0)
        {
            // 3D distance to desiredPosition; only travel mode uses it.
            float dist = (desiredPosition - transform.position).magnitude;
            if (followShip)
            {
                // If the target is gone, one new search runs. If it finds nothing, following stops
                // until a later search finds a target.
                if (shipToFollow == null && !noMoreEnemies)
                {
                    SetNewShipToFollow(null);
                    if(shipToFollow == null)
                    {
                        noMoreEnemies = true;
                        followShip = false;
                        return;
                    }
                }

                // Scaling by (1,0,0)+(0,0,1) drops height, so only horizontal distance decides
                // between path following and circling.
                if ((Vector3.Scale(transform.position, Vector3.right + Vector3.forward) - Vector3.Scale(shipToFollow.transform.position, Vector3.right + Vector3.forward)).magnitude > berth * 2)
                {
                    strat = "move to";
                    // Rescanning every 3 seconds can switch targets and queue a new path request.
                    pathingTimer += Time.fixedDeltaTime;
                    if (pathingTimer > 3)
                    {
                        pathingTimer = 0;
                        SetNewShipToFollow(null); 
                    }

                    CalculateErrors(subDest);
                    moveToPoint(subDest);

                    // Index 0 is never skipped here; earlier waypoints advance once within 30
                    // units.
                    if (queuePos > 0 && posError.magnitude < 30)
                    {
                        CycleQueue();
                    }
                }
                else
                {
                    pathingTimer += Time.fixedDeltaTime;
                    if (pathingTimer > 3)
                    {
                        pathingTimer = 0;
                        SetNewShipToFollow(null); 
                    }
                    
                    strat = "circle";
                    circleTarget(berth * 1.5f);
                }
            }
            


            else if(travelToDest)
            {
                // Follows the path until within 30 units of desiredPosition, then aims at it
                // directly.
                if(dist > 30f)
                {
                    CalculateErrors(subDest);
                    moveToPoint(subDest);

                    if(queuePos > 0 && posError.magnitude < 25)
                    {
                        CycleQueue();
                    }
                }
                else
                {
                    CalculateErrors(desiredPosition);
                    moveToPoint(desiredPosition);
                }
            }
            else 
            {
                // Idle: rescans every 3 seconds so a newly found enemy starts following.
                pathingTimer += Time.deltaTime;
                if(pathingTimer > 3)
                {
                    pathingTimer = 0;
                    SetNewShipToFollow(null);
                }
            }

            //OK I WANT SOME OWN COMMANDS
            if(goToNewDest)
            {
                goToNewDest = false;
                SetNewDest();
            }
            if(findNewTarget)
            {
                findNewTarget = false;
                SetNewShipToFollow(null);
            }
            
            
        }
    }

    public void SetNewDest()
    {
        followShip = false;
        travelToDest = true;
        // The path is computed at once; queuePos starts at Length so the first decrement in
        // CycleQueue lands on the last element.
        positionQueue = NavNet.findPathToPoint(transform.position, desiredPosition);
        queuePos = positionQueue.Length;
        CycleQueue();
        // An empty path leaves subDest unchanged.
        if(queuePos < positionQueue.Length)
            subDest = positionQueue[queuePos];
    }

    /// <summary>
    /// Passing a ship skips scoring; passing null picks the best-scoring enemy, and if none is
    /// found the current target and mode are kept.
    /// </summary>
    public void SetNewShipToFollow(GameObject ship)
    {
        //SHIP CHOOSER
        if(ship == null)
        {
            float[] values = new float[GMData.GMDataScript.allAirships.Count];
            int j = 0;

            float maxVal = float.NegativeInfinity;
            
            //all addition
            foreach(GameObject possibleTarget in GMData.GMDataContainer.GetComponent<GMData>().allAirships)
            {
                if(possibleTarget == null) continue;
                shipManager ptSM = possibleTarget.GetComponent<shipManager>();
                shipProps ptShip = ptSM.sProps;
                // Score = minus distance, plus engines × guns × 50 capped at 200, minus 1000 if
                // disabled. Example: an enemy 300 away with 2 engines and 3 guns scores -300 + 200
                // = -100; a grounded one 150 away scores -150 + 200 - 1000 = -950.
                values[j] = 0;

                //negative
                values[j] -= (possibleTarget.transform.position - transform.position).magnitude;
                
                //positive
                values[j] += Mathf.Clamp(ptShip.engines.Count * (ptShip.weapons.Count + ptShip.portsideCannons.Count + ptShip.aftCannons.Count + ptShip.forwardCannons.Count) * 50, 0, 200);
                // Ships that are vulnerable (grounded or without propellers) or critical (without
                // pressure) get -1000. The engine and gun score is capped at 200, so distance and
                // state outweigh armament.
                values[j] += ((int)ptSM.shipState & (int)(shipManager.disabledStatus.grounded | shipManager.disabledStatus.clipped)) > 0 | ((int)ptSM.shipState & (int)shipManager.disabledStatus.pressureless) > 0 ? -1000 : 0;
                
                //skip friendlies and self
                if (possibleTarget == transform.root.gameObject || ptSM.team == shipToManage.team || ptSM.team == -1)
                {
                    j++; 
                    continue;
                }

                if(values[j] > maxVal)
                {
                    maxVal = values[j];
                    ship = possibleTarget;
                }
                j++;
            }
        }

        if (ship == null) return;

        travelToDest = false;

        // The setter recomputes berth and turns following on before the path request.
        shipToFollow = ship;

        FindPathToShip();
    }

    //add this turd to the NavNet pathQueue if the pathfinder is free
    public void FindPathToShip()
    {
        if(!waitingForPath)
        {
            waitingForPath = true;
            // The path starts 1.5 berths from the ship toward the target and ends at the target's
            // current position.
            startPos = transform.position + 1.5f*berth*(shipToFollow.transform.position - transform.position).normalized;
            endPos = shipToFollow.transform.position;
            NavNetManager.navNetManager.pathQueue.Add(this);
        }
    }

    //get rid of one step in the current path queue
    public void CycleQueue()
    {
        // Drops to the next waypoint and skips further ones while no terrain is near and a
        // Linecast on layer mask 1 to the following waypoint is clear, so the ship cuts corners
        // where it has a line of sight.
        queuePos --;
        if(queuePos < 0)
        {
            queuePos = 0;
        }
        if(queuePos > 0 && !checkForTerrain() && !Physics.Linecast(transform.position, positionQueue[queuePos -1], 1))
        {
            CycleQueue();
            return;
        }

        // Resets the start of the segment that steerWithRudders follows.
        stepStartPoint = transform.position;
        if(queuePos >= 0 & queuePos < positionQueue.Length) //there *shouldnt* be a case where this isnt true, but there are runtime exceptions too so whatever
        {
            subDest = positionQueue[queuePos];
        }
    }

    Vector3 pointOnLine(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
    {
        // Projects point onto the infinite line. Example: line (0,0,0)→(10,0,0) and point (4,0,3)
        // give (4,0,0).
        Vector3 relativePoint = point - lineStart;
        Vector3 lineDirection = lineEnd - lineStart;
        return lineStart + Vector3.Dot(relativePoint, lineDirection)/Vector3.Dot(lineDirection, lineDirection) * lineDirection;
    }

    bool checkForTerrain()
    {
        // Box of half-extent berth/2 around the ship, on layer mask 1, matched by the "terrain"
        // tag.
        Collider[] terrainNear = Physics.OverlapBox(transform.position, Vector3.one * (berth)/2, Quaternion.identity, 1);
        foreach(Collider c in terrainNear)
        {
            if(c.tag == "terrain")
            {
                return true;
            }
        }
        return false;
    }
    
    void Brake()
    {
        
        strat = "braking";

        int isBack = 1;
        // isBack is -1 when the error velocity points more along the ship's forward axis than
        // against it.
        if((posErrorVelocity - transform.forward).sqrMagnitude < (posErrorVelocity + transform.forward).sqrMagnitude)
        {
            isBack = -1;
        }

        // Thrust grows with horizontal speed times thrustKD, capped at ±0.5; yaw rate is damped
        // with turnDGain.
        shipToManage.fThrust = Mathf.Clamp(-isBack * new Vector3(rb.velocity.x, 0, rb.velocity.z).magnitude * thrustKD, -.5f, .5f);
        shipToManage.vTurn = Mathf.Clamp(-rb.angularVelocity.y * turnDGain , -1, 1);

        
        // Extra push against the forward axis: 0.05 × mass × speed.
        rb.AddForce(-transform.forward * rb.velocity.magnitude * rb.mass * 5 * 1/100);
    }

    void moveToPoint(Vector3 dPos)
    {
        // Allowed heading error is 20° when on the point, growing to 45° at 30 or more units.
        // Example: 15 units gives 20 + 12.5 = 32.5°; past that, thrust is zeroed so the ship turns
        // first.
        if(angleError < /*relative angle required for going full speed*/ 20 + 25 * Mathf.Clamp01(flatError.magnitude/30))
        {
            matchDestinationXZ(dPos);
        }
        else
        {
            shipToManage.fThrust = 0;
        }

        // With no thrust and more than about 1.4 units away (sqrMagnitude > 2) it turns in place;
        // with no thrust and closer it pushes directly and aligns to desiredRotationPoint;
        // otherwise it steers with rudders.
        if (Mathf.Abs(shipToManage.fThrust) < .01 && flatError.sqrMagnitude > 2) 
        {
            lookAtDestination(dPos);
        }
        else if (Mathf.Abs(shipToManage.fThrust) < .01)
        {
            cheat();
            matchRotation();
        }
        else
        {
            steerWithRudders(dPos);
        }

        matchDestinationHeight();
    }

    void CalculateErrors(Vector3 dPos)
    {
        lastPosError = posError;
        posError = dPos - transform.position;
        if(lastPosUnset)
        {
            lastPosError = posError;
            lastPosUnset = false;
        }
        // Change per physics step, not per second.
        posErrorVelocity = posError - lastPosError;

        flatError = new Vector3(posError.x, 0, posError.z);
        angleError = Vector3.Angle(flatForward, flatError);
        flatForward = new Vector3(transform.forward.x, 0, transform.forward.z);

    }
        

    float lastAngle;
    Vector3 pointDownHeading;
    void steerWithRudders(Vector3 dPos)
    {
        // On the last waypoint it steers straight at dPos; otherwise it aims 25 units ahead of its
        // projection onto the current path segment.
        if(queuePos <= 0)
        {
            int left = 1;
            // left is -1 when dPos is nearer the ship's left side, +1 otherwise, giving the angle
            // a sign.
            if((dPos - (transform.position + transform.right)).sqrMagnitude > (dPos - (transform.position - transform.right)).sqrMagnitude)
            {
                left = -1;
            }
            shipToManage.vTurn = Mathf.Clamp(angleError * left * rTurnPGain -rTurnDGain * rb.angularVelocity.y * left, -1, 1);
        }
        else
        {
            int left = 1;

            //figure out what direction to head down
            Vector3 pointOnPath = pointOnLine(stepStartPoint, positionQueue[queuePos], transform.position);
            pointDownHeading = pointOnPath + (positionQueue[queuePos] - stepStartPoint).normalized * 25;
            
            if((pointDownHeading - (transform.position + transform.right)).sqrMagnitude > (pointDownHeading - (transform.position - transform.right)).sqrMagnitude)
            {
                left = -1;
            }

            //do the
            Vector3 fHeading = pointDownHeading - transform.position;
            fHeading = new Vector3(fHeading.x, 0, fHeading.z);
            float fAngle = Vector3.Angle(fHeading, new Vector3(transform.forward.x, 0, transform.forward.z));
            // D term uses the change in signed angle since the previous call.
            shipToManage.vTurn = Mathf.Clamp(fAngle * left * rTurnPGain - rTurnDGain * (lastAngle - fAngle * left), -1, 1);
    
            lastAngle = fAngle * left;
        }
    }

    void matchRotation()
    {
        int left = 1;
        // desiredRotationPoint is used as a direction relative to the ship.
        Vector3 targetPoint = transform.position + desiredRotationPoint;
        Vector3 targetVectorForward = targetPoint - transform.position;
        Vector3 flatTargetVector = new Vector3(targetVectorForward.x, 0, targetVectorForward.z);
        rotationAngleError = Vector3.Angle(flatForward, flatTargetVector);

        if((targetPoint - (transform.position + transform.right)).sqrMagnitude > (targetPoint - (transform.position - transform.right)).sqrMagnitude)
        {
            left = -1;
        }

        turnModP = rotationAngleError * left * turnPGain;
        turnModV = turnDGain * rb.angularVelocity.y;
        shipToManage.vTurn = Mathf.Clamp(turnModP - turnModV, -1, 1);
    }

    /// <summary>
    /// Thrust = forward × horizontal distance × thrustKP minus the damped error velocity, clamped
    /// to ±1. Example: 50 units, thrustKP 0.01 and no velocity give 0.5.
    /// </summary>
    void matchDestinationXZ(Vector3 dPos)
    {
        float distError = flatError.magnitude;
        int forward = 1;

        // forward becomes -1 when dPos is behind, so the ship reverses toward it.
        if((dPos - (transform.position + transform.forward)).sqrMagnitude > (dPos - (transform.position - transform.forward)).sqrMagnitude)
        {
            forward = -1;
        }

        int isBack = 1;
        if((posErrorVelocity - transform.forward).sqrMagnitude < (posErrorVelocity + transform.forward).sqrMagnitude)
        {
            isBack = -1;
        }

        shipToManage.fThrust = Mathf.Clamp(forward * distError * thrustKP - isBack * new Vector3(posErrorVelocity.x, 0, posErrorVelocity.z).magnitude * thrustKD, -1f, 1);
    }

    void matchDestinationHeight()
    {
        // The raycast result is cached in hit between checks; it looks 1.5 × height down on the
        // obstacle layer and ignores triggers.
        elevationTimer++;
        if(elevationTimer % 5 == 0)
            hit = Physics.Raycast(new Ray(transform.position, Vector3.down), sProps.height * 1.5f, NavNetManager.navNetManager.vObstacleLayer, QueryTriggerInteraction.Ignore);

        if(!hit ) 
        {
            // PD on height error; an obstacle below instead forces full lift.
            shipToManage.uLift = Mathf.Clamp(posError.y * liftKP - posErrorVelocity.y * liftKD, -1, 1);
        }
        else
        {
            shipToManage.uLift = 1;
        }
    }

    void circleTarget(float radius)
    {
        // Radius-long vector from target to ship; flatPerp is that vector turned 90° about the
        // vertical axis.
        Vector3 toAgent = (transform.position - shipToFollow.transform.position).normalized * radius;
        flatPerp = new Vector3(-toAgent.z, 0, toAgent.x);

        Vector3 proj= Vector3.Project(transform.forward, flatPerp).normalized * lead;

        int left = 1;
        // Picks the rotation sign so the aim point is 60° around the circle in the direction the
        // ship is already heading.
        if(Vector3.Angle(proj, flatPerp) < 90)
        {
            left *= -1;
        }

        Quaternion angleMod = Quaternion.AngleAxis(left * 60, Vector3.up);

        flatPerp = angleMod * toAgent;
        
        CalculateErrors(shipToFollow.transform.position + flatPerp);
        moveToPoint(shipToFollow.transform.position + flatPerp);
    }

    bool checkForObstacles(Vector3 offset)
    {
        // offset is in ship-size units: (0,0,1) tests a ship-sized box 1.5 ship lengths ahead, on
        // layers 0 and 8, ignoring triggers.
        return Physics.CheckBox(transform.position + 1.5f * transform.TransformDirection(Vector3.Scale(offset, sProps.size)), sProps.size/2, transform.rotation, 257, QueryTriggerInteraction.Ignore);
    }

    float lastLADAngle;

    void lookAtDestination(Vector3 dPos)
    {
        int left = 1;
        if((dPos - (transform.position + transform.right)).sqrMagnitude > (dPos  - (transform.position  - transform.right)).sqrMagnitude)
        {
            left = -1;
        }

        // PD on heading error; the D term uses the change in signed angle since the last call.
        shipToManage.vTurn = Mathf.Clamp(angleError * left * turnPGain - turnDGain * (lastLADAngle - angleError * left), -1, 1);
        lastLADAngle = angleError * left;
    }

    /// <summary>
    /// Draws the current path segment in green, the circle aim point in blue and the rudder aim
    /// point in red.
    /// </summary>
    void lookAtDestinationDebug()
    {
        if(positionQueue != null && queuePos < positionQueue.Length)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(stepStartPoint, positionQueue[queuePos]);
        }
        
        if(shipToFollow != null)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(transform.position, shipToFollow.transform.position + flatPerp);
        }

        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position, pointDownHeading);
    }

    /// <summary>
    /// Accelerates the ship directly by flatError × cheatKP, bypassing its propellers.
    /// </summary>
    void cheat()
    {
        rb.AddForce(flatError * rb.mass * cheatKP);
        //only use this at the end when it's close to keep me from falling asleep
    }

    void OnDrawGizmos()
    {
        lookAtDestinationDebug();
    }
}
