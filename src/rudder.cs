/*
 * Classifies a rudder part by how it is oriented against the ship root when the part is
 * initialized, then adds it to the parent shipProps vRudders list and sets the sign multipliers
 * upMod and turnMod. sideMode 0 means ruddUp runs along the root's vertical and ruddFor along its
 * forward axis, 1 means ruddUp runs along root right, and 2 means it runs along root forward. Only
 * modes 0 and 1 add to rudderTorque. The rudder draws pressure only while the animator's Turn
 * float is nonzero.
 */
using UnityEngine;

public class rudder : MonoBehaviour {

	public GameObject rudd;
	public int upMod;
	public int sideMode;
	public Transform buldge;
	public Animator a;
	public int turnHash;
	public float bGain;
	public float turnTime;
	public int backMod;
	public int turnMod;
	public Vector3 ruddUp;
	public Vector3 ruddFor;
	public int draw;
	public shipPart partData;
	public float force;


	void Awake() {

		partData = GetComponent<shipPart>();
		// The hash is cached once so that GetPressureDraw does no string lookup on each call.
		turnHash = Animator.StringToHash("Turn");
		GetComponent<shipPart>().initialize += initProps;
		GetComponent<shipPart>().disablePart += disableSpecial;

	}

    int GetPressureDraw()
    {
        return draw * ((a.GetFloat (turnHash) != 0) ? 1 : 0);
    }



    public void initProps()
	{

		transform.root.GetComponent<shipManager>().SubscribeDraw(GetPressureDraw);

		// This is the world-space y of ruddUp, rounded; for example, ruddUp pointing straight up
		// gives 1.
		upMod = Mathf.RoundToInt(transform.TransformDirection(ruddUp).y);

		// backMod is only ever set to 1 here; otherwise it keeps its serialized value.
		if (transform.localPosition.z > 0) {
			backMod = 1;
		} 

		// Both axes are converted into root space, so the test does not depend on how the ship is
		// rotated in the world.
		if (Mathf.Abs(transform.root.InverseTransformDirection(transform.TransformDirection(ruddUp)).y) > 0.5 && Mathf.Abs (transform.root.InverseTransformDirection(transform.TransformDirection(ruddFor)).z) > 0.5) {
				sideMode = 0;
				shipProps p = transform.parent.gameObject.GetComponent<shipProps>();
				p.vRudders.Add(this);
                // The added torque is force times the lever arm, which is the root-space z of the
                // thrust offset point. For example, force 2 at z = -3 adds 6.
                p.rudderTorque += force * Mathf.Abs(transform.root.InverseTransformPoint(transform.TransformPoint(partData.props.thrustOff)).z);
                // These two branches cover every sign combination, so turnMod is always set. After
                // the flip below, the net result is upMod when z <= 0 and -upMod when z > 0.
                if ((transform.localPosition.z > 0 && transform.localPosition.y < 0) || (transform.localPosition.z <= 0 && transform.localPosition.y >= 0)) {
					turnMod = upMod;
				} else if ((transform.localPosition.z <= 0 && transform.localPosition.y < 0) || (transform.localPosition.z > 0 && transform.localPosition.y >= 0)) {
					turnMod = -1 * upMod;
				}
				if (transform.localPosition.y < 0) {
					turnMod *= -1;
				}
		} else if (Mathf.Abs(Vector3.Dot(transform.TransformDirection (ruddUp), transform.root.right)) > 0.9f) 
		{
            shipProps p = transform.parent.gameObject.GetComponent<shipProps>();
            p.vRudders.Add(this);
            sideMode = 1;
            p.rudderTorque += force * Mathf.Abs(transform.root.InverseTransformPoint(transform.TransformPoint(partData.props.thrustOff)).x);
            // upMod is overwritten here: -1 when the part's forward runs along root up, otherwise
            // 1.
            if (Mathf.Abs(Vector3.Dot(transform.forward, transform.root.up)) > 0.9f) {
				upMod = -1;
			} else {
				upMod = 1;
			}
			if (transform.localPosition.y > 0) {
				// turnMod is -1 only for a part with world x below 0 whose ruddUp faces root right
				// when above the parent, or root left when below it.
				if (transform.position.x < 0 & Vector3.Dot(transform.TransformDirection (ruddUp), transform.root.right) > 0.9f) {
					turnMod = -1;
				} else {
					turnMod = 1;
				}
			} 
			else 
			{
				if (transform.position.x < 0 & Vector3.Dot(transform.TransformDirection (ruddUp), -transform.root.right) > 0.9f) {
					turnMod = -1;
				} else {
					turnMod = 1;
				}
			}

		} 
		else if (Mathf.Abs(Vector3.Dot(transform.TransformDirection (ruddUp), transform.root.forward)) > 0.9f) 
		{
			// A part matching none of the three tests is not added to vRudders.
			sideMode = 2;
			shipProps p = transform.parent.gameObject.GetComponent<shipProps>();
			p.vRudders.Add(this);
		} 


	}

	public void disableSpecial()
	{
		transform.root.GetComponent<shipManager>().UnsubscribeDraw(GetPressureDraw);
        transform.parent.GetComponent<shipProps>().vRudders.Remove(this);
    }


}
