/*
 * Guides a homing missile by supplying the projectile base class with a per-step velocity change
 * (SpeedAdjust) and a turn vector (Turn). Speed follows a curve over timeAlive divided by
 * primeTime. Once timeAlive passes half of primeTime, the missile picks one enemy ship and an aim
 * point on it, both kept until the next OnEnable. Turn then steers toward that point only while
 * nothing blocks the line to it.
 */
using UnityEngine;

public class Missile : projectile
{
    [SerializeField]
    private AnimationCurve speedOverLifeTime;
    [SerializeField]
    private float primeTime; //how long until the missile finds its target
    [SerializeField]
    private ParticleSystem tail;
    [SerializeField]
    private float turnSpeed;
    [SerializeField]
    private float maxTurn;
    private bool primed;
    /// <summary>
    /// Stays null until priming finds a ship; while null, Turn returns zero and the missile flies
    /// straight.
    /// </summary>
    private shipManager target = null;
    /// <summary>
    /// Aim point in the target's local space, converted with TransformPoint each step so it follows
    /// the moving ship.
    /// </summary>
    private Vector3 targetError;

    Vector3 turnForce;

    float dot; //how closely we are pointed at a target (for turning)
    float dist; //how far away we are from this target (for choosing targets)

    Vector3 newSpeed = Vector3.zero;
    /// <summary>
    /// Holds the previous step's velocity, so SpeedAdjust can return a difference instead of an
    /// absolute speed.
    /// </summary>
    Vector3 lastSpeed = Vector3.zero;
    private int visibilityLayerMask = 8388609;

    void OnEnable()
    {
        // With newSpeed at zero, the first SpeedAdjust call returns the full starting velocity as
        // its delta.
        newSpeed = Vector3.zero;
        primed = false;
        target = null;
        if(c != null)
        {
            c.lastShot = gameObject;
        }
    }
    private void OnDisable()
    {
        if (c != null)
        {
            c.lastShot = null;
        }
    }
    public override void ExtraFire()
    {
        tail.gameObject.SetActive(false);
        // Parents the tail about 1.95 units behind the missile, hidden until priming shows it.
        tail.transform.parent = transform;
        tail.transform.localPosition = new Vector3(0, 0, -1.95f);
    }
    public override void ExtraDetonate()
    {
        // Detaching the tail leaves its particles in the world instead of moving or vanishing with
        // the missile.
        tail.transform.parent = null;
        tail.gameObject.SetActive(true);
    }
    public override Vector3 SpeedAdjust()
    {
        lastSpeed = newSpeed;
        // Base speed is 40 scaled by the curve; at timeAlive equal to primeTime the curve is read
        // at 1.
        newSpeed = transform.forward * 40 * speedOverLifeTime.Evaluate(timeAlive / primeTime);

        //if we havent turned on seeking yet and we are past half of our prime time, we need to turn on seeking
        if (!primed & timeAlive > primeTime / 2)
        {
            primed = true;
            tail.gameObject.SetActive(true);
            float tempDist = float.PositiveInfinity; //find some shipmanager that is closest to us
            // Takes the opposing team's list as 1 minus this team, so the index assumes teams 0
            // and 1.
            foreach(shipManager ship in GMData.GMDataScript.shipManagers[1 - c.shipMan.team])
            {
                if (ship != null)
                {
                    dot = Vector3.Dot(Vector3.Normalize(ship.GetWorldCOM(Vector3.zero) - transform.position), transform.forward);
                    dist = (transform.position - ship.transform.position).sqrMagnitude;
                    // A ship counts as visible if any one of six lines, to the ends of its rotated
                    // size axes, is unobstructed.
                    bool visible = !Physics.Linecast(transform.position, ship.transform.position + ship.transform.rotation * (ship.sProps.size.y * Vector3.up), visibilityLayerMask)
                        | !Physics.Linecast(transform.position, ship.transform.position + ship.transform.rotation * (-ship.sProps.size.y * Vector3.up), visibilityLayerMask)
                        | !Physics.Linecast(transform.position, ship.transform.position + ship.transform.rotation * (ship.sProps.size.x * Vector3.right), visibilityLayerMask)
                        | !Physics.Linecast(transform.position, ship.transform.position + ship.transform.rotation * (-ship.sProps.size.x * Vector3.right), visibilityLayerMask)
                        | !Physics.Linecast(transform.position, ship.transform.position + ship.transform.rotation * (ship.sProps.size.z * Vector3.forward), visibilityLayerMask)
                        | !Physics.Linecast(transform.position, ship.transform.position + ship.transform.rotation * (-ship.sProps.size.z * Vector3.forward), visibilityLayerMask);
                    // A dot above -0.707 keeps ships within about 135 degrees of forward. Among
                    // those, the nearest by squared distance wins.
                    if (dist < tempDist & dot > -0.707f & visible)
                    {
                        tempDist = dist;
                        target = ship;
                    }
                }
            }

            if(target != null)
            {
                //find out if this ship has an engine
                if(target.sProps.engines.Count > 0) //mod out the random value to get an engine that the ship has to aim for
                {
                    // Picks engine number rd, then walks the collection to reach it.
                    int rd = c.r.Next() % target.sProps.engines.Count;
                    int counter = 0;
                    foreach (engine temp in target.sProps.engines)
                    {
                        if(rd == counter)
                        {
                            targetError = temp.transform.localPosition;
                            break;
                        }
                        counter++;
                    }
                }
                else
                {
                    // Without engines, aims at a random offset, e.g. width 10 gives x between -5
                    // and 5.
                    targetError = new Vector3(target.sProps.width * ((float)c.r.NextDouble() - 0.5f), 0, target.sProps.length * ((float)c.r.NextDouble() - 0.5f));
                }
            }
        }

        return newSpeed - lastSpeed;
    }
    public override Vector3 Turn()
    {
        //If we arent targeting anything then we dont want to do anything
        if(target != null)
        {
            // A blocked line stops steering for this step only; the target is kept.
            if (Physics.Linecast(transform.position, target.transform.TransformPoint(targetError), visibilityLayerMask))
            {
                turnForce = Vector3.zero;
            }
            else
            {
                dot = Vector3.Dot(Vector3.Normalize(target.transform.TransformPoint(targetError) - transform.position), transform.forward);
                // Steers along the part of the offset perpendicular to forward. Clamping dot keeps
                // Acos defined, and the angle in radians is capped at maxTurn.
                turnForce = Vector3.Normalize(Vector3.ProjectOnPlane(target.transform.TransformPoint(targetError) - transform.position, transform.forward)) * Mathf.Clamp(Mathf.Acos(Mathf.Clamp(dot, -1f, 1f)), 0, maxTurn);
                turnForce *= turnSpeed * speedOverLifeTime.Evaluate(timeAlive / primeTime) * Time.fixedDeltaTime;
            }
        }
        else
        {
            turnForce = Vector3.zero;
        }
        return turnForce;
    }
}
