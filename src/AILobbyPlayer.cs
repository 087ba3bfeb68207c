using UnityEngine;

/// <summary>
/// An AI captain in the lobby: its seat, its ship design (an index into gmdPrefab.aiShips) and its
/// player list entry. A plain MonoBehaviour; every machine makes its own copy.
/// </summary>
public class AILobbyPlayer : MonoBehaviour {

	public int				ship;
	public int				captainNum;
	public int				teamNum;
	public GMData			gmdPrefab;
	public PlayerBlock	playerBlockProto;
	public PlayerBlock	pb;

	void Awake() {
		transform.SetParent(DMTeamManager.DMTM.transform);   // kept with the seats (across the match's scene load) and gone with them
		// The player list entry, under the object tagged "playerList"; it has no lobby player.
		pb = Instantiate(playerBlockProto, GameObject.FindGameObjectWithTag("playerList").transform, false);
		pb.nameTag.text = "AI Captain";
		DMTeamManager.DMTM.RedrawPlayerList();
	}

	void OnDestroy() {
		if(pb != null)
			Destroy(pb.gameObject);
	}

	public saveData2 GetShipSave() {
		return AirshipGenerator.TextToSave(gmdPrefab.aiShips[ship].bytes);
	}

	/// <summary>
	/// Builds this captain's registered ship as an AI ship at its team's spawn point.
	/// </summary>
	public void SpawnInShip() {
		spawnManager spawnMan = GameObject.FindGameObjectWithTag("spawnMan").GetComponent<spawnManager>();
		Vector3 spawnPoint = spawnMan.spawnPoints[teamNum * 4 + captainNum].transform.position;
		DMTeamManager.DMTM.StartCoroutine(AirshipGenerator.AsyncFileToShip(captainNum + teamNum * DMTeamManager.DMTM.shipsPerTeam, spawnPoint, teamNum, true));
	}
}
