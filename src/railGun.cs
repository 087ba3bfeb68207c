/*
 * Fires a charged beam weapon. Update sets the animator's fire flag whenever the part is active
 * and the animator is in an idle-tagged state, and scales the reload speed by ship efficiency.
 * StartRecoil plays the audio and effects and casts a ray to find the beam length. Where the pilot
 * is the local player controller, it then gathers colliders in a box along the beam and counts
 * aligned focuser lenses. That count picks the damage from damagePerLens, which is sent per ship
 * and per player. Network serialization adds nothing beyond the base class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class railGun : fixedCannon {

	[SerializeField]
	ParticleSystem firePS;

    public ParticleSystem lExhaustEmitter;
    public ParticleSystem rExhaustEmitter;

    public float[] damagePerLens;  //damage by number of lenses hit
    public float armorPenetration;

	[SerializeField]
	Vector3 psSpawnPoint;

	public float blastRadius;
    public float range;

    private string focuserTag = "focuser";

    public override void Update() {
        if (sp.active & a.GetCurrentAnimatorStateInfo(0).IsTag("idle")) {
            startCharge();
        }else if (!sp.active) {
            a.SetBool(fireHash, false);
        }

        // Lower efficiency gives a slower reload animation, e.g. efficiency 0.5 plays at half
        // speed.
        a.SetFloat(reloadSpeedHash, shipMan.efficiency);
    }

    public void startCharge() {
        cloaded = false;
        a.SetBool(fireHash, true);
    }

    public override void FixedUpdate() {
    }

    /// <summary>
    /// fires the beam; for every lens it passes through, damage is taken from damagePerLens
    /// </summary>
    public override void StartRecoil() {
        // cloaded is cleared by startCharge and set again here when the shot fires.
        cloaded = true;

        if (!shipMan.WeaponAudios[sp.groupNum].audios[fireAudioType].isPlaying) {
            shipMan.WeaponAudios[sp.groupNum].audios[fireAudioType].Play();
        }

		lExhaustEmitter.Play();
		rExhaustEmitter.Play();

        RaycastHit hit;

        // Layer mask 1 tests only layer 0, and triggers are ignored. On a miss the distance is
        // forced to range, so the beam spans its full reach.
        bool rayHit = Physics.Raycast(transform.TransformPoint(projSpawnPoint), transform.forward, out hit, range, 1, QueryTriggerInteraction.Ignore);
        hit.distance = rayHit ? hit.distance : range;

        // The box below is centred 2 units past the hit distance with half-length equal to that
        // distance. With a hit at 10, the box runs from 2 to 22 units ahead.
        Vector3 blastCenter = transform.position + transform.forward * (hit.distance + 2f) + transform.up;

        ParticleSystem.MainModule main = firePS.main;
        // A longer beam gets a longer particle lifetime. A hit at 50 with range 100 gives 0.25,
        // and a miss gives 0.5.
        main.startLifetimeMultiplier = hit.distance / range / 2f;

        // Detaching the effect leaves it in world space, so later gun movement doesn't drag it
        // along.
        firePS.transform.parent = null;

        firePS.transform.position = transform.TransformPoint(psSpawnPoint);
        firePS.transform.forward = transform.forward;
        firePS.Play();

        // Hit detection and damage sending happen only on the client whose local player controls
        // this ship.
        if (shipMan.pilot == playercontrol.localPC) {
            int lensHit = 0;
            HashSet<shipPart> parts = new HashSet<shipPart>();
            HashSet<GameObject> players = new HashSet<GameObject>();

            HashSet<GameObject> ships = new HashSet<GameObject>();
            HashSet<GameObject> hitLenses = new HashSet<GameObject>();

            Collider[] blastHit = Physics.OverlapBox(blastCenter,
                new Vector3(blastRadius, blastRadius, hit.distance), transform.rotation, 655617);

            foreach (Collider col in blastHit) {
                GameObject collided = col.gameObject;
                // Hits on sub-colliders count against their owning root part, and the hash sets
                // keep a part with many colliders from being counted twice.
                if (collided.GetComponent<subPart>() != null) {
                    collided = collided.GetComponent<subPart>().rootPart;
                }

                if (collided.GetComponent<shipPart>() != null & !collided.CompareTag(focuserTag)) {
                    ships.Add(collided.transform.parent.gameObject);

                    parts.Add(collided.GetComponent<shipPart>());
                }
                else if (collided.CompareTag(focuserTag)) {
                    // The lens's thrustOff point is moved into gun space and offset from the gun's
                    // own thrustOff. A lens counts as passed through when it faces within about 18
                    // degrees of the beam and lies under 0.25 units off the beam sideways.
                    // Otherwise it is damaged like any other part.
                    Vector3 psLocalPos = transform.InverseTransformPoint(collided.transform.TransformPoint(collided.GetComponent<shipPart>().props.thrustOff));
                    Vector3 focuserThrustOff = psLocalPos - GetComponent<shipPart>().props.thrustOff;

                    Vector2 diff = new Vector2(focuserThrustOff.x, focuserThrustOff.y);
                    if (Math.Abs(Vector3.Dot(transform.forward, collided.transform.forward)) > .95f && diff.magnitude < .25f) {
                        if (!hitLenses.Contains(collided)) {
                            hitLenses.Add(collided);
                            lensHit++;
                        } else {
                            continue;
                        }
                    }
                    else {
                        ships.Add(collided.transform.parent.gameObject);
                        parts.Add(collided.GetComponent<shipPart>());
                    }
                }
                else if (collided.transform.root.GetComponent<playerHP>() != null ) {
                    players.Add(collided.transform.root.gameObject);
                }
            }

            // Extra lenses stop at the last entry: with 3 entries, 5 lenses use index 2.
            if (lensHit >= damagePerLens.Length) {
                lensHit = damagePerLens.Length - 1;
            }

            // With no lenses passed, damagePerLens[0] applies.
            float damage = damagePerLens[lensHit];

            foreach (GameObject ship in ships) {

                HashSet<shipPart> partsOnShip = new HashSet<shipPart>();

                partsOnShip.UnionWith(parts);
                // Keeps only the hit parts whose direct parent is this ship.
                partsOnShip.RemoveWhere(part => part.transform.parent.gameObject != ship);

                float[] dmgs = new float[partsOnShip.Count];
                
                shipPart[] targets = new shipPart[partsOnShip.Count];
                partsOnShip.CopyTo(targets);

                int[] nums = new int[targets.Length];

                int j = 0;

                for (int i = 0; i < targets.Length; i++) {
                    nums[j] = targets[i].partNum;
                    // Armor reduces damage only by the amount it exceeds penetration, and the
                    // result is never negative. For example, damage 40, reduction 15 and
                    // penetration 5 give 30.
                    dmgs[i] = Mathf.Max(0, damage - Mathf.Max(0, targets[i].props.damageReduction - armorPenetration));
                    j++;
                }

                if (shipMan.pilot != null) {
                    // With a pilot, the command receives raw damage and penetration along with the
                    // part numbers instead of the per-part dmgs.
                    shipMan.pilot.GetComponent<commands>().CmdDamageManyParts(ship, nums, damage, armorPenetration);
                    CrosshairManager.crosshair.HitMarker();

                }
                else {
                    // Without a pilot, the per-part damage computed above is applied directly.
                    commands.cmds.damageParts(targets, dmgs);
                }
            }

            foreach (GameObject player in players) {
                if (shipMan.pilot != null) {
                    // The command carries the damage onward and health is lowered locally at once,
                    // in that order as with the other weapons (a host's command counts it once).
                    shipMan.pilot.GetComponent<playerHP>().CmdSendDamage(damage, player);
                    player.GetComponent<playerHP>().hp -= damage;
                    CrosshairManager.crosshair.HitMarker();
                }
                else {
                    // Without a pilot, health is lowered here and then sent through the RPC.
                    player.GetComponent<playerHP>().hp -= damage;
                    commands.cmds.RpcServerDamagePlayer(damage, player);
                }
            }
        }
    }
    

    /// <summary>
    /// should prevent dealing damage to the player's own ship
    /// not something we want.
    /// </summary>
    private bool compareShip(GameObject part, GameObject ship) {
        // Returns true only when the part's direct parent object is the given ship.
        if (part.transform.parent.gameObject != ship) {
            return false;
        }
        else {
            return true;
        }
    }

    void UNetVersion() {
    }

    #region net

    public override bool OnSerialize(NetworkWriter writer, bool forceAll){
        bool wroteSyncVar = false;
        // The class has no sync variables of its own, so the result reflects only what the base
        // class wrote.
        bool wroteSyncList = base.OnSerialize(writer, forceAll);
        return wroteSyncVar || wroteSyncList;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState){
        // All deserialization is left to the base class.
        base.OnDeserialize(reader, initialState);
    }

    #endregion
}
