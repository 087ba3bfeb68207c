/*
 * Finds what the player is looking at and lets it be used. Each frame, while not spectating, a
 * short ray picks a target, resolving subPart hits to their root part. Pressing E while the
 * animator is in an idle-tagged state activates that target. The crosshair text and bloom refresh
 * only on frames where the gazed collider changes, or right after an activation.
 */
using UnityEngine;
using UnityEngine.Networking;
public class playerBrain : NetworkBehaviour {

    bool newTarg = true;
    public Collider lastTarg;
    public GameObject passTarg;
    RaycastHit hitData;

    public GameObject activePart;

    public playercontrol pc;

    Animator a;
	// Use this for initialization
	void Start () {
        // A setting of 0 removes the named image effect component from this object.
        if (PlayerPrefs.GetInt("SSAO") == 0) {
            Destroy(GetComponent("ScreenSpaceAmbientOcclusion"));
        }
        if (PlayerPrefs.GetInt("AA") == 0) {
            Destroy(GetComponent("Antialiasing"));
        }
        a = GetComponentInChildren<Animator>();
        pc = transform.parent.GetComponent<playercontrol>();
	}

    [SerializeField]
    string activatableTag;

	// Update is called once per frame
	void Update () {
        if (!pc.spectating) {
            gaze();
            activatePart();
        }
        CHControl();
    }

    public void CHControl() {
        if (newTarg) {
            UpdateCH();
        }
    }

    public void UpdateCH() {
        // The tag test uses the collider actually hit, while the Activatable is looked up on
        // passTarg or on its subPart's root.
        if (passTarg != null && hitData.collider.CompareTag(activatableTag)) {
            if (passTarg.GetComponent<Activatable>()) {
                CrosshairManager.crosshair.SetText(passTarg.GetComponent<Activatable>().GetNote());
                CrosshairManager.crosshair.baseBloomMult = 1.5f;
            } else if (passTarg.GetComponent<subPart>() && passTarg.GetComponent<subPart>().rootPart.GetComponent<Activatable>()) {
                CrosshairManager.crosshair.SetText(passTarg.GetComponent<subPart>().rootPart.GetComponent<Activatable>().GetNote());
                CrosshairManager.crosshair.baseBloomMult = 1.5f;
            } else {
                CrosshairManager.crosshair.SetText(
                    string.Empty
                    );
                CrosshairManager.crosshair.baseBloomMult = 1f;
            }
        } else {
            CrosshairManager.crosshair.SetText(
                string.Empty
                );
            CrosshairManager.crosshair.baseBloomMult = 1f;
        }
    }




    void gaze() {
        // A 1.5-unit ray that also hits trigger colliders.
        Physics.Raycast(new Ray(transform.position, transform.forward), out hitData, 1.5f, 524545, QueryTriggerInteraction.Collide);
        if (hitData.collider != null) {
            if (hitData.collider.GetComponent<subPart>() != null) {
                passTarg = hitData.collider.GetComponent<subPart>().rootPart;
            } else {
                passTarg = hitData.collider.gameObject;
            }
        } else {
            passTarg = null;
        }

        // newTarg stays true only for the frame the collider changes, so CHControl, which runs
        // after gaze, refreshes the crosshair once per change.
        if (hitData.collider != lastTarg) {
            lastTarg = hitData.collider;
            newTarg = true;
            
        } else if (newTarg) {
            newTarg = false;
        }

        

    }


    void activatePart(){
		// Requires E pressed this frame, a target, the Interactables HUD flag, and a layer 0
		// animator state tagged idle; UpdateCH then refreshes the note after activation.
		if (Input.GetKeyDown ("e") & passTarg != null & ((UI_HUDManager.HUDCanvas.huds & UI_HUDManager.HUDFlags.Interactables) > 0)) {
			if(a.GetCurrentAnimatorStateInfo(0).IsTag("idle")){

                GameObject targPart = passTarg;

                if (hitData.collider.CompareTag(activatableTag)) {
                    targPart.GetComponent<Activatable>().TryActivate(gameObject);
                }
                UpdateCH();
			}

		}
	}
}
