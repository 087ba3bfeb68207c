/*
 * Moves and turns the builder each physics step while focus.menuTog is false.
 */
using UnityEngine;

public class playercontroller : MonoBehaviour {
    public float speedMax;
    float strafe;
    float stride;
    float twist;
    float lift;
    Vector3 speed;
    public float sensitivity;

    public focus f;

    void Start()
    {
        // GetFloat returns 0 when the key, spelled sensitvity, was never set, which leaves turning
        // disabled.
        sensitivity = PlayerPrefs.GetFloat("sensitvity");
    }

    void FixedUpdate()
    {
        if (!focus.menuTog)
        {
            strafe = Input.GetAxis("Horizontal");
            stride = Input.GetAxis("Vertical");
            twist = Input.GetAxis("Mouse X")* sensitivity;
            lift = Input.GetAxis("Jump");
            speed = new Vector3(strafe, lift, stride);
            // Normalizing makes any nonzero input full length, so a half-pressed stick still moves
            // at speedMax and diagonals are no faster.
            speed.Normalize();
            transform.Translate(speed * speedMax * Time.fixedDeltaTime);
            transform.Rotate(0f, twist * Time.fixedDeltaTime, 0f);
        }
    }
}
