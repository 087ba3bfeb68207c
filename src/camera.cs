/*
 * Pitches the camera from vertical mouse movement while the menu is not toggled.
 */
using UnityEngine;

public class camera : MonoBehaviour
{
    public GameObject player;
    Vector3 rot;
    float min = -85, max = 85;

    public int invert = 1;
    Vector3 v3Rotate;
    public float sensitivity;

    void Start()
    {
        // Reads the key exactly as spelled; a missing key yields 0, so the camera stays still.
        sensitivity = PlayerPrefs.GetFloat("sensitvity");
        transform.localEulerAngles = v3Rotate;
    }

    void FixedUpdate()
    {
        if (!focus.menuTog)
        {
            v3Rotate.x += Input.GetAxis("Mouse Y") * sensitivity * Time.fixedDeltaTime * invert;
            v3Rotate.x = Mathf.Clamp(v3Rotate.x, min, max);
            // The rotation is negated, so with invert at 1, moving the mouse up tilts the view
            // upward.
            transform.localEulerAngles = -v3Rotate;
        }
    }
}
