/*
 * Opens right-click context menus for a lobby slot, each placed just off the cursor and told its
 * id or target. Ids 0 and 1 open mouseOverOptions, and id 3 on an AI captain opens the team
 * manager's AI menu. Any slot whose block holds a lobby player can also open kick or invite menus,
 * based on how that slot relates to the local player.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CaptainButton : MonoBehaviour, IPointerDownHandler {

	public int id;
	public GameObject mouseOverOptions;
	public PopupMenu crewInfoMouseover;
	[SerializeField]
	private PlayerBlock pb;

	public void OnPointerDown (PointerEventData eventData) {
		if (eventData.button == PointerEventData.InputButton.Right) {
			if (!UIAudiomanager.UIAM.mouseover.isPlaying) {
				UIAudiomanager.UIAM.mouseover.Play ();
			}
			if (id == 1 || id == 0) {
				mouseOverOptions.SetActive (true);
				mouseOverOptions.transform.position = Input.mousePosition + new Vector3 (1, -1, 0);
				mouseOverOptions.GetComponent<PopupMenu> ().id = id;
			} else if (id == 3 && pb.team > -1 && pb.captain > -1 && DMTeamManager.DMTM.teamCaptains [pb.team] [pb.captain].tag == "ai") {
				DMTeamManager.DMTM.AIOptions.SetActive (true);
				// Screen y starts at the bottom, so in the lower half the menu opens just below
				// the cursor and higher up it is pushed 130 units further down.
				if (Input.mousePosition.y < Screen.height/2) {
					DMTeamManager.DMTM.AIOptions.transform.position = Input.mousePosition + new Vector3 (1, -1, 0);
				} else {
					DMTeamManager.DMTM.AIOptions.transform.position = Input.mousePosition + new Vector3 (1, -130, 0);
				}
				DMTeamManager.DMTM.AIOptions.GetComponent<PopupMenu> ().id = pb.captain + pb.team * 10;
			}
			if (pb != null && pb.lb != null) {
				// Kick menu: pb is in the local player's own captain slot, the local player has no
				// crew index (-1) and pb.md is 1.
				if (pb.team == lobbyPlayerManager.localLobbyPM.playerTeamNum && pb.captain == lobbyPlayerManager.localLobbyPM.playerCaptainNum && lobbyPlayerManager.localLobbyPM.playerCrewNum == -1 && pb.md == 1) {
					DMTeamManager.DMTM.kickPlayerOptions.SetActive (true);
					DMTeamManager.DMTM.kickPlayerOptions.transform.position = Input.mousePosition + new Vector3 (1, -1, 0);
					DMTeamManager.DMTM.kickPlayerOptions.GetComponent<PopupMenu> ().target = pb.lb;
				}
				// Invite menu: pb is in a different team or captain slot and is not the local
				// lobby player.
				if ((pb.team != lobbyPlayerManager.localLobbyPM.playerTeamNum || pb.captain != lobbyPlayerManager.localLobbyPM.playerCaptainNum) && pb.lb != lobbyPlayerManager.localLobbyPM) {
					DMTeamManager.DMTM.invitePlayerOptions.SetActive (true);
					DMTeamManager.DMTM.invitePlayerOptions.transform.position = Input.mousePosition + new Vector3 (1, -1, 0);
					DMTeamManager.DMTM.invitePlayerOptions.GetComponent<PopupMenu> ().target = pb.lb;
				}
			}
		}
	}
}
