/*
 * Drives a ship propeller part. When the part's initialize event fires, it finds the root
 * shipManager, subscribes its pressure-draw callback and, if its thrust runs along the ship's
 * forward or right axis, registers with the parent shipProps; only forward thrusters add thrust
 * and torque. Each frame the animator speed follows ship efficiency. The draw callback charges
 * pressure only while that speed is nonzero. The disablePart event undoes the subscription and
 * registration, so Awake must hook both events before they fire.
 */
using System;
using UnityEngine;

public class propellor : MonoBehaviour
{
    #region fields
    public int speedMod;
    public shipPart partData;
    shipManager ship;
    public Animator a;
    public Vector3 thrustDirection;
    public Vector3 thrustOff;
    public int aSpeed;
    public int sideMode = 0;

    [SerializeField]
    int pressureDraw;

    [SerializeField]
    public bool excludeAudio = true;

    int spinDir = 1;

    #endregion

    #region initialization
    void Awake() {
        aSpeed = Animator.StringToHash("Speed");
        GetComponent<shipPart>().initialize += initProps;
        GetComponent<shipPart>().disablePart += disableSpecial;
    }

    int GetPressureDraw()
    {
        // Yields pressureDraw while spinning and 0 when stopped; for example, pressureDraw 5 at
        // speed 0 reports 0.
        return pressureDraw * (a.GetFloat(aSpeed) != 0 ? 1 : 0);
    }
    
    public void initProps() {
        ship = gameObject.transform.root.GetComponent<shipManager>();
        ship.SubscribeDraw(GetPressureDraw);

        // A part on the left (negative local x) whose thrust has positive local y spins the other
        // way, so mirrored propellers animate in opposite directions.
        if (transform.localPosition.x < 0)
            if (transform.InverseTransformDirection(thrustDirection).y > 0)
                spinDir = -1;


        // An absolute dot product above 0.9 means the thrust lies within about 26 degrees of the
        // ship's forward axis, pointing either way. Torque grows with sideways distance: thrust 10
        // at x = -3 adds 30.
        if (Math.Abs(Vector3.Dot(transform.root.forward, transform.TransformDirection(thrustDirection))) > .9f)
        {
            shipProps sProps = gameObject.transform.parent.GetComponent<shipProps>();
            sProps.thrustParts.Add(this);
            ship.pressureReq += gameObject.GetComponent<shipPart>().props.pressureDraw;
            sProps.PropellorTorque += GetComponent<shipPart>().props.thrust * Mathf.Abs(transform.localPosition.x);
            sProps.PropellorThrust += GetComponent<shipPart>().props.thrust;

            if (!excludeAudio) {
            }
        }
        else if (Math.Abs(Vector3.Dot(transform.root.right, transform.TransformDirection(thrustDirection))) > .9f)
        {
            sideMode = 1;
            shipProps sProps = gameObject.transform.parent.GetComponent<shipProps>();
            sProps.thrustParts.Add(this);
            ship.pressureReq += gameObject.GetComponent<shipPart>().props.pressureDraw;
            if (!excludeAudio) {
            }
        }
    }
    #endregion

    #region destruction
    public void disableSpecial() {
        ship.UnsubscribeDraw(GetPressureDraw);
        ship.sProps.thrustParts.Remove(this);
        if (!excludeAudio && ship.sProps.thrustParts.Count > 0) {
        }
    }
    #endregion

    #region updating
    void Update() {
        if (ship != null) {
            if (a != null) {
                // For example, efficiency 0.5, speedMod 2 and spinDir -1 give speed -10.
                a.SetFloat(aSpeed, ship.efficiency * speedMod * 10 * spinDir);
            }
        }else {
            Debug.Log("null ship");
        }
    }
    #endregion
}
