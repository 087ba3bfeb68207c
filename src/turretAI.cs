using UnityEngine;

/// <summary>
/// The module shipManager.finalize puts on each turret of an AI ship. On the server it takes the
/// turret over: it aims at the ship the AI captain follows and fires both guns while the turret is
/// on target and the ship is within the guns' reach.
/// </summary>
public class turretAI : MonoBehaviour {
	private turret tur;
	private AutoPilot pilot;

	void Start () {
		turret parentTurret = transform.parent.GetComponent<turret> ();
		if (!parentTurret.isServer) {
			return;
		}
		tur = parentTurret;
		pilot = transform.root.GetComponent<shipManager> ().aiBrain;
		tur.isAI = true;
		tur.aiModule = gameObject;
		tur.StartCoroutine (tur.rotateTowardsAI ());
	}

	void FixedUpdate () {
		if (tur == null || tur.g1 == null) {
			return;
		}
		GameObject target = pilot != null ? pilot.shipToFollow : null;
		bool fire = false;
		if (target != null) {
			// The aim in the turret's own frame, as rotateTowardsAI turns ring and swivel to it.
			Vector3 toTarget = target.transform.position - tur.g1.transform.position;
			tur.desiredRot = Quaternion.LookRotation (tur.transform.InverseTransformDirection (toTarget));
			fire = tur.onTarget && toTarget.magnitude < tur.g1.p.speed * tur.g1.p.lifeTime;
		}
		tur.g1On = fire;
		tur.g2On = fire;
	}
}
