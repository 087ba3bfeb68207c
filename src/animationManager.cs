/*
 * Drives a player's held-tool actions from the first-person rig. Start resolves the owning player
 * and camera, and every later cast depends on them. The public methods then cast from the camera
 * to apply melee damage, firearm shots, repairs and charge placement, and set animator parameters.
 * Each action reads the active tool for reach, damage and effect prefabs, and resolves hit
 * colliders through subPart to their root part. It sends the result through the player's commands
 * or playerHP components and spawns a local effect that is destroyed after 3.5 seconds.
 */
using UnityEngine;


using UnityEngine.Networking;

public class animationManager : MonoBehaviour {

    GameObject player;
    GameObject playerCam;

    public playercontrol pc;
    public GameObject rightHand;
    [SerializeField]
    Transform leftHand;

    public Animator a;

    /// <summary>
    /// Animator parameter IDs are hashed once in Awake so the setters at the end avoid string
    /// lookups on each call.
    /// </summary>
    int equipHash, gripHash, reloadRevolverHash;

    /// <summary>
    /// Selects what hit() runs: 0 calls PrimaryHit, 1 calls SecondaryHit, and any other value does
    /// nothing.
    /// </summary>
    public int hitMode;

    string treeTag = "tree";


    void Awake() {
        equipHash = Animator.StringToHash("equipTool");
        gripHash = Animator.StringToHash("Grip");
        reloadRevolverHash = Animator.StringToHash("reloadRevolver");
    }


    void Start () 
    {
		// The player root must sit exactly two levels above this object; both the camera and pc
		// are read from its playercontrol.
		player = transform.parent.parent.gameObject;
		playerCam = player.GetComponent<playercontrol> ().cam;
		pc = player.GetComponent<playercontrol> ();
		if(playerCam == null){
			print ("null Cam");
		}
    }


    public void Blackout() {
        UI_HUDManager.HUDCanvas.blackoutTimer = 1.5f;
    }

    public void ToggleZoom() {
        pc.cam.GetComponent<cameraControl>().ToggleZoom();
    }


    public void hit() {
        switch (hitMode) {
            case (0):
                pc.activeTool.PrimaryHit();
                break;
            case (1):
                pc.activeTool.SecondaryHit();
                break;
        }
    }

    /// <summary>
    /// Setting transform.parent keeps the tool's world pose, whereas SwapToRight also restores the
    /// held local position and rotation.
    /// </summary>
    public void SwapToLeft() {
        pc.activeTool.transform.parent = leftHand;
    }

    public void SwapToRight() {
        pc.activeTool.transform.parent = rightHand.transform;
        pc.activeTool.transform.localPosition = pc.activeTool.heldPosition;
        pc.activeTool.transform.localRotation = Quaternion.Euler(pc.activeTool.heldRotation);
    }


    /// <summary>
    /// Places the active boarding charge with a 0.1-radius sphere cast up to 1.8 units from the
    /// camera. Returns true only when a shipPart, directly or through subPart, was hit and the drop
    /// command sent. The active tool must be a BoardingCharge or the cast throws.
    /// </summary>
    public bool DropCharge() {

        RaycastHit hitInfo;
        Physics.SphereCast(new Ray(playerCam.transform.position, playerCam.transform.forward), 0.1f, out hitInfo, 1.8f, 655617);

        BoardingCharge bC = ((BoardingCharge)pc.activeTool);

        if(hitInfo.collider != null) {

            GameObject hitObject = hitInfo.collider.gameObject;



            if(hitObject.GetComponent<subPart>() != null) {
                hitObject = hitObject.GetComponent<subPart>().rootPart;
            }
            if (hitObject.GetComponent<shipPart>() != null) {
                // Point and rotation are sent in the part's local space: the rotation faces along
                // the surface normal, then the part's own rotation is removed.
                Quaternion cRot = Quaternion.Inverse(hitObject.transform.rotation) * Quaternion.LookRotation(hitInfo.normal, Vector3.up);
                pc.GetComponent<commands>().CmdSendDropable(bC.dropID, hitObject, hitObject.transform.InverseTransformPoint(hitInfo.point), cRot);
                return true;
            }
        }
        return false;
    }




    /// <summary>
    /// Melee resolution sphere-casts with the tool's fatness as radius and reach as length. It then
    /// branches on an enemy player, a ship part, a tree, any other surface, or nothing, each with
    /// its own effect prefab.
    /// </summary>
    public void damageEvent () {
        RaycastHit hitInfo;

		toolBase hitTool = pc.activeTool;

       Physics.SphereCast(new Ray(playerCam.transform.position, playerCam.transform.forward), hitTool.fatness, out hitInfo, hitTool.reach, 655617);

        if (hitInfo.collider != null) 
		{
			GameObject hitObject = hitInfo.collider.gameObject;

            if(hitObject.GetComponent<subPart>() != null) {
                hitObject = hitObject.GetComponent<subPart>().rootPart;
            }

            // Any object whose root carries playercontrol counts as a player, except the caster's
            // own root.
            if ((hitObject.transform.root).GetComponent<playercontrol>() != null & hitObject != player) {

                hitObject = (hitObject.transform.root).gameObject;

				float dmg = hitTool.damage;

                // Players already at zero hp are skipped; hp is lowered locally as well as through
                // CmdSendDamage.
                if (hitObject.GetComponent<playerHP>().hp > 0){
                    CrosshairManager.crosshair.HitMarker(0);
                    
                    player.GetComponent<playerHP>().CmdSendDamage(dmg, hitObject);
					Destroy(Instantiate(hitTool.a1HitSuccess, hitInfo.point, Quaternion.FromToRotation(Vector3.forward, hitInfo.normal)), 3.5f);

                    player.GetComponent<commands>().CmdMeleeHitEffect(hitTool.toolID);


                    hitObject.GetComponent<playerHP>().hp -= dmg;
				}

            } else if (hitObject.GetComponent<shipPart>() != null) {
                float dmg = hitTool.damage;

                // The part's damageReduction minus the tool's armorPen, floored at 0, is
                // subtracted from damage, and the result is kept in 0..1000. Example: damage 30,
                // reduction 20, armorPen 5 gives 30 - 15 = 15; with armorPen 25 the full 30 goes
                // through.
                float postRedDmg = Mathf.Clamp(dmg - Mathf.Clamp(hitObject.GetComponent<shipPart>().props.damageReduction - hitTool.armorPen,0,Mathf.Infinity),0,1000);

                if(postRedDmg > 0) {
                    CrosshairManager.crosshair.HitMarker(0);
                    player.GetComponent<commands>().CmdDamagePart(hitObject, postRedDmg);
                    Destroy(Instantiate(hitTool.a1HitSuccess, hitInfo.point, Quaternion.FromToRotation(Vector3.forward, hitInfo.normal)), 3.5f);

                    player.GetComponent<commands>().CmdMeleeHitEffect(hitTool.toolID);

                    // Scrap reward scales with the share of damage that got through: 15 of 30 adds
                    // 0.25.
                    player.GetComponent<playerInventory>().scrap += ((postRedDmg / dmg) * 0.5f);
                } else {
                    Destroy(Instantiate(hitTool.a1HitFail, hitInfo.point, Quaternion.FromToRotation(Vector3.forward, hitInfo.normal)), 3.5f);
                }
            } else if (hitObject.CompareTag(treeTag)) {

                // Trees are found by tag and must carry pseudoTree for its treeID.
                player.GetComponent<commands>().CmdDamageTree(hitObject.GetComponent<pseudoTree>().treeID);
                Destroy(Instantiate(hitTool.a1HitSuccess, hitInfo.point, Quaternion.FromToRotation(Vector3.forward, hitInfo.normal)), 3.5f);

                CrosshairManager.crosshair.HitMarker(-1);

                player.GetComponent<commands>().CmdMeleeHitEffect(hitTool.toolID);
            } else {
                Destroy(Instantiate(hitTool.a1HitFail, hitInfo.point, Quaternion.FromToRotation(Vector3.forward, hitInfo.normal)), 3.5f);
            }
		} else {
            // On a miss the effect spawns at full reach straight ahead of the camera.
            Destroy(Instantiate(hitTool.a1HitMiss, playerCam.transform.position + playerCam.transform.forward * hitTool.reach, Quaternion.identity), 3.5f);
		}
    }


    /// <summary>
    /// Fires one ray and returns the impact point, or the point at reach along the ray on a miss.
    /// It applies the same player and ship-part damage rules as melee, but gives no scrap reward
    /// and has no tree case.
    /// </summary>
    public Vector3 FirearmAttack() {

        RaycastHit hitInfo;
		toolBase hitTool = pc.activeTool;

        // The ray starts 0.2 units ahead of the camera; forward is scaled by 30, so the
        // camera-space spread vector only tilts the direction slightly before Ray normalizes it.
        Ray shot = new Ray(playerCam.transform.position + 0.2f * playerCam.transform.forward, playerCam.transform.forward * 30f + playerCam.transform.TransformDirection(hitTool.GetSpread()));
        Physics.Raycast(shot, 
            out hitInfo, hitTool.reach, 655617);
        if (hitInfo.collider != null) {

            GameObject hitObject = hitInfo.collider.gameObject;
            if (hitObject.GetComponent<subPart>() != null) {
                hitObject = hitObject.GetComponent<subPart>().rootPart;
            }

            if ((hitObject.transform.root).GetComponent<playercontrol>() != null & hitObject != player) {
                float bonusMult = 1f;
                // The head tag is checked on the hit object, or its root part, before hitObject is
                // replaced by the player root; a headshot multiplies damage by 2.5.
                if (hitObject.CompareTag("head")) {
                    bonusMult = 2.5f;
                }
                hitObject = (hitObject.transform.root).gameObject;

				float dmg = hitTool.damage * bonusMult;

                if (hitObject.GetComponent<playerHP>().hp > 0){
                    CrosshairManager.crosshair.HitMarker(0);

                    player.GetComponent<playerHP>().CmdSendDamage(dmg, hitObject);
					Destroy(Instantiate(hitTool.a1HitSuccess, hitInfo.point, Quaternion.FromToRotation(Vector3.forward, hitInfo.normal)), 3.5f);

                    hitObject.GetComponent<playerHP>().hp -= dmg;
                }
            } else if (hitObject.GetComponent<shipPart>() != null) {
                shipPart sp = hitObject.GetComponent<shipPart>();

                float dmg = hitTool.damage;
                float postRedDmg = Mathf.Clamp(dmg - Mathf.Clamp(sp.props.damageReduction - hitTool.armorPen, 0, Mathf.Infinity), 0, 1000);

                if (postRedDmg > 0) {
                    CrosshairManager.crosshair.HitMarker(-1);
                    player.GetComponent<commands>().CmdDamagePart(hitObject, postRedDmg);
                    Destroy(Instantiate(hitTool.a1HitSuccess, hitInfo.point, Quaternion.FromToRotation(Vector3.forward, hitInfo.normal)), 3.5f);
                } else { 
                    Destroy(Instantiate(hitTool.a1HitFail, hitInfo.point, Quaternion.FromToRotation(Vector3.forward, hitInfo.normal)), 3.5f);
                }
			}else {
				Destroy(Instantiate(hitTool.a1HitFail, hitInfo.point, Quaternion.FromToRotation(Vector3.forward, hitInfo.normal)), 3.5f);
			}
        } else {
            hitInfo.point = shot.GetPoint(hitTool.reach);
            Destroy(Instantiate(hitTool.a1HitMiss, hitInfo.point, Quaternion.identity), 3.5f);

        }
        return hitInfo.point;
    }


    /// <summary>
    /// Repair reaches 1.9 units and needs at least 1 scrap. A damaged ship part gets repairVal as
    /// negative damage for 1 scrap. Then each damaged, alive neighbor gets half that for 0.5 scrap
    /// while scrap lasts, even if the main part was at full hp. Without a part, a damaged teammate
    /// other than the player is healed.
    /// </summary>
    public void repairEvent() {

        RaycastHit hitInfo;

        Physics.SphereCast(playerCam.transform.position, 0.05f, playerCam.transform.forward, out hitInfo, 1.9f, 655617);
		// The tool comes from the playercontrol on this object's hierarchy root rather than from
		// the cached pc.
		toolBase hitTool = ((gameObject.transform.root).gameObject.GetComponent<playercontrol>().activeTool).GetComponent<toolBase>();
		if (hitInfo.collider != null) {
			playerHP targetedHP = hitInfo.collider.transform.root.GetComponent<playerHP> ();
			shipPart hitPart = hitInfo.collider.GetComponent<shipPart>();

            if (hitInfo.collider.GetComponent<subPart>()) {
                hitPart = hitInfo.collider.GetComponent<subPart>().rootPart.GetComponent<shipPart>();
            }

            //hit any shippart while holding crescent and have loot, then try to repair it
            if (player.GetComponent<playerInventory>().scrap >= 1f) {

				bool success = false;

				if(hitPart != null){
                    shipManager sm = hitPart.transform.root.GetComponent<shipManager>();
                    if (hitPart.hp < hitPart.props.maxHp) {
						success = true;
						player.GetComponent<commands> ().CmdDamagePart (hitPart.gameObject, -hitTool.repairVal);
						player.GetComponent<playerInventory>().scrap --;
					} else {
						Destroy(Instantiate(hitTool.a2HitFail, hitInfo.point, Quaternion.FromToRotation(Vector3.forward, hitInfo.normal)), 3.5f);
					}
                    


                    //reduced repair for adjacent parts
                    for (int i = 0; i < hitPart.props.neighbors.Length; i++)
                    {
                        // Neighbors are indices into the ship manager's parts array.
                        if ( sm.sProps.parts[hitPart.props.neighbors[i]].hp < sm.sProps.parts[hitPart.props.neighbors[i]].props.maxHp
                            & sm.sProps.parts[hitPart.props.neighbors[i]].alive &  player.GetComponent<playerInventory>().scrap >= 0.5f)
                        {
                            player.GetComponent<playerInventory>().scrap -= 0.5f;
                            player.GetComponent<commands>().CmdDamagePart(sm.sProps.parts[hitPart.props.neighbors[i]].gameObject, (-hitTool.repairVal)/2);
                            success = true;
                        }
                    }
                } else if(targetedHP != null && targetedHP.gameObject != player && targetedHP.team == player.GetComponent<playerHP>().team && targetedHP.hp < targetedHP.hpMax) {
                    // The heal is a quarter of repairVal, sent as negative damage and clamped so
                    // hp cannot pass hpMax. Example: repairVal 40 gives -10; at hp 90 and hpMax
                    // 100 the range is -10..0, so -10 applies, and at hp 95 it becomes -5.
                    float healAmt = Mathf.Clamp(-hitTool.repairVal / 4, targetedHP.hp - targetedHP.hpMax, 0);
                    player.GetComponent<playerInventory>().scrap--;
                    success = true;

                    player.GetComponent<playerHP>().CmdSendDamage(healAmt, targetedHP.gameObject);
                    player.GetComponent<commands>().CmdMeleeHitEffect(hitTool.toolID);

                    targetedHP.hp -= healAmt;
                }
                // success is set by the main part, any repaired neighbor or a heal, and it picks
                // the effect prefab.
                if (success) {
                    CrosshairManager.crosshair.HitMarker(-1);
                    Destroy(Instantiate(hitTool.a2HitSuccess, hitInfo.point, Quaternion.FromToRotation(Vector3.forward, hitInfo.normal)), 3.5f);
                } else {
                    Destroy(Instantiate(hitTool.a2HitFail, hitInfo.point, Quaternion.FromToRotation(Vector3.forward, hitInfo.normal)), 3.5f);
                }
			}
		}
	
    }



    public void ReloadRevolver() {
        a.SetTrigger(reloadRevolverHash);
    }

    public void setRHGripState(int state) {
        a.SetInteger(gripHash, state);
    }

    public void animateEquip() {
        a.SetTrigger(equipHash);
    }


}
