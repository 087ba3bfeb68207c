/*
 * Shows an airship model on a turntable. Start puts the local player's saved ship under
 * shipLocation, and the two Build methods swap in a ship from save data or from the team manager's
 * captain list. Update spins the turntable while a ship exists, lets the mouse turn it and zooms
 * the main orthographic camera.
 */
using UnityEngine;

public class BackgroundManager : MonoBehaviour {
	private Transform ship;
	public Transform captainsShip;
	public float spinSpeed;
	public Transform shipLocation;

	void Start () {
		if (localPlayer.localBottle != null) {
			ship = AirshipGenerator.SaveToDisplay (localPlayer.localBottle.shipFile, localPlayer.localBottle).transform;
			ship.transform.position = shipLocation.position;
			ship.parent = shipLocation;
		}
	}

	public void BuildShip(saveData2 s){
		// Start only sets ship when localBottle exists; with no local player there is nothing to hide.
		if (ship != null) ship.gameObject.SetActive (false);
		if (captainsShip != null) {
			DestroyImmediate (captainsShip.gameObject);
		}
		// After this line ship and captainsShip are the same object, so the next Build call hides
		// it and then destroys it, while the ship made in Start is only hidden, never destroyed.
		captainsShip = ship = AirshipGenerator.SaveToDisplay (s, localPlayer.localBottle).transform;
		captainsShip.position = shipLocation.position;
		captainsShip.parent = shipLocation;
	}

	public void BuildCaptainsShip(){
		if (ship != null) ship.gameObject.SetActive (false);
		if (captainsShip != null) {
			DestroyImmediate (captainsShip.gameObject);
		}
		// Captain ships are stored flat, team after team, with teamCaptains[0].Length slots per
		// team: team 1, captain 2 with three captains per team reads index 1*3+2 = 5.
		captainsShip = ship = AirshipGenerator.SaveToDisplay (DMTeamManager.DMTM.captainShips [lobbyPlayerManager.localLobbyPlayer.GetComponent<lobbyPlayerManager> ().playerTeamNum * DMTeamManager.DMTM.teamCaptains [0].Length + lobbyPlayerManager.localLobbyPlayer.GetComponent<lobbyPlayerManager> ().playerCaptainNum], localPlayer.localBottle).transform;
		captainsShip.position = shipLocation.position;
		captainsShip.parent = shipLocation;

	}
		
	void Update () {
		if (ship != null) {
			shipLocation.Rotate (Vector3.up * Time.deltaTime * spinSpeed);
		}
		// Holding lmb turns the turntable against the mouse's horizontal motion, on top of the
		// automatic spin.
		if (Input.GetButton ("lmb")) {
			shipLocation.Rotate (-Vector3.up * Time.deltaTime * spinSpeed * Input.GetAxis ("Mouse X"));
		}
		// The wheel zooms by changing orthographicSize, which is then clamped to the range 1 to
		// 50.
		Camera.main.orthographicSize -= Time.deltaTime * Input.GetAxis ("Wheel");
		Camera.main.orthographicSize = Mathf.Clamp (Camera.main.orthographicSize, 1, 50);
	}


}
