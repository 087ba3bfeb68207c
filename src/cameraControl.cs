/*
 * Handles camera look for a player, with a zoom toggle that divides both field of view and
 * sensitivity by ten. In normal play it handles pitch only. While playercontrol reports
 * spectating, it adds free-fly movement and rotation. Settings come from PlayerPrefs in Start, and
 * zoom also writes the reduced sensitivity back to playercontrol.
 */
using UnityEngine;

public class cameraControl : MonoBehaviour {
    public Vector3 v3Rotate;
    public float sensitivity;
    float startSense;
    float min = -85, max = 85;

    Vector3 moveSpeed, liftSpeed;
    playercontrol pc;

    public Camera cam, fpCam;
    float startFOV;

    public Animator anim;
    int invert;

    public bool zoom;

    float specSpeed;

    void Awake() {
        fpCam.depthTextureMode = DepthTextureMode.None;
    }



	// Use this for initialization
	void Start () {

        // An invertLook value of 0 or more, including a missing key, means normal look; a negative
        // value inverts pitch.
        if (PlayerPrefs.GetInt("invertLook") >= 0) {
            invert = 1;
        } else {
            invert = -1;
        }

        sensitivity = PlayerPrefs.GetFloat("sensitvity");
        startSense = sensitivity;
        startFOV = cam.fieldOfView;
        pc = transform.parent.GetComponent<playercontrol>();
        GetComponent<UnityStandardAssets.ImageEffects.SunShafts>().sunTransform = GameObject.FindGameObjectWithTag("sun").transform;

    }

    /// <summary>
    /// Zoom divides the start FOV and sensitivity by 10 on both cameras, so 60 degrees becomes 6;
    /// unzooming restores the values captured in Start.
    /// </summary>
    public void ToggleZoom() {
        zoom = !zoom;
        if (zoom) {
            sensitivity = startSense / 10f;
            cam.fieldOfView = startFOV / 10f;
            fpCam.fieldOfView = startFOV / 10f;

            pc.sensitvity = startSense / 10f;
        } else {
            sensitivity = startSense;
            cam.fieldOfView = startFOV;
            fpCam.fieldOfView = startFOV;

            pc.sensitvity = startSense;
        }
    }

    public void UnZoom() {
        if (zoom) ToggleZoom();
    }

	void FixedUpdate () {
        // Spectator free-fly pitches about the local axis and yaws about world up, so the horizon
        // stays level. Holding lmb raises speed from 14 to 30, and the 0.1 Lerp per step smooths
        // starts and stops.
        if (pc.spectating & Cursor.lockState == CursorLockMode.Locked) {
            transform.Rotate(new Vector3(-Input.GetAxis("Mouse Y") * sensitivity * Time.fixedDeltaTime * invert, 0, 0), Space.Self);
            transform.Rotate(new Vector3(0f, Input.GetAxis("Mouse X") * sensitivity * Time.fixedDeltaTime, 0f), Space.World);

            if (Input.GetButton("lmb")) {
                specSpeed = 30f;
            } else {
                specSpeed = 14f;
            }

            moveSpeed = Vector3.Lerp(moveSpeed, new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical")) * Time.fixedDeltaTime * specSpeed, 0.1f);
            liftSpeed = Vector3.Lerp(liftSpeed, new Vector3(0, Input.GetAxis("Jump"), 0) * Time.fixedDeltaTime * specSpeed, 0.1f);

            transform.Translate(moveSpeed, Space.Self);
            transform.Translate(liftSpeed, Space.World);

        } else if (!pc.lookOverride & Cursor.lockState == CursorLockMode.Locked) {

            // Pitch accumulates in v3Rotate.x, is clamped to ±85 and is applied negated; it and
            // the sway only take effect while the cursor is hidden.
            float dMouse = Input.GetAxis("Mouse Y") * sensitivity * invert;

            v3Rotate.x += dMouse * Time.fixedDeltaTime;

            v3Rotate.x = Mathf.Clamp(v3Rotate.x, min, max);

            if (!Cursor.visible) {
                anim.SetFloat("sway_vert", Mathf.Lerp(anim.GetFloat("sway_vert"), dMouse / 1000f, 0.1f));
                transform.localEulerAngles = -v3Rotate;
            }
        }
	}

}
