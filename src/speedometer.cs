/*
 * Turns a dial about its local z by the root rigidbody's speed over maxSpeed; at the default 12, a
 * speed of 6 gives 180 degrees.
 */
using UnityEngine;

public class speedometer : MonoBehaviour {

	public GameObject dial;
    private Rigidbody rb;
    private Quaternion startRot;
    public float maxSpeed = 12;

	public void Start()
	{
        rb = transform.root.GetComponent<Rigidbody>();
        startRot = dial.transform.localRotation;
    }

	void Update () {
        // Resetting to the starting rotation each frame keeps Rotate from accumulating.
        dial.transform.localRotation = startRot;
        dial.transform.Rotate(new Vector3(0f, 0f, rb.velocity.magnitude/maxSpeed * 360));
	}

}
