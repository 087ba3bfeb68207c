/*
 * A lobby context menu that hides when the pointer leaves and turns button clicks into AI, kick
 * and invite requests. Each action shares DMTeamManager's JoinTimer as a cooldown: it runs only
 * while the timer is negative, then sets it to 0.5 for kicks or 1 otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PopupMenu : MonoBehaviour, IPointerExitHandler {
	public lobbyPlayerManager target;
	public int id;

	/// <summary>
	/// id packs two digits: id / 10 and id % 10 become the first two arguments, so id 23 gives 2
	/// and 3.
	/// </summary>
	public void ChangeAIShip(int ship) {
		// With no local lobby player, the ship is changed directly and without the cooldown;
		// otherwise a command is sent.
		if(lobbyPlayerManager.localLobbyPM != null) {
			if(DMTeamManager.DMTM.JoinTimer < 0) {
				DMTeamManager.DMTM.JoinTimer = 1;
				lobbyPlayerManager.localLobbyPM.CmdRequestAIShip(id / 10, id % 10, ship);
			} else
				ChatManager.chatManager.AddMessage("You cannot request AI so rapidly", null, Color.red, FontStyle.Bold);
		}
		else
			DMTeamManager.DMTM.ChangeAIShip(id / 10, id % 10, ship);
	}

	public void OnPointerExit(PointerEventData eventData) {
		gameObject.SetActive(false);
	}

	public void AddAI() {
		if(DMTeamManager.DMTM.JoinTimer < 0) {
			DMTeamManager.DMTM.JoinTimer = 1;
			DMTeamManager.DMTM.AddAI(id);
		}
		else
			ChatManager.chatManager.AddMessage("You cannot request AI so rapidly", null, Color.red, FontStyle.Bold);
	}

	public void KickCrewMate() {
		// Kick and invite need a target player and do nothing without one.
		if(target != null) {
			if(DMTeamManager.DMTM.JoinTimer < 0) {
				DMTeamManager.DMTM.JoinTimer = 0.5f;
				lobbyPlayerManager.localLobbyPM.CmdKickCrew(target.gameObject);
			}
			else
				ChatManager.chatManager.AddMessage("You cannot kick so rapidly", null, Color.red, FontStyle.Bold);
		}
	}

	public void InviteCrew() {
		if(target != null) {
			if(DMTeamManager.DMTM.JoinTimer < 0) {
				DMTeamManager.DMTM.JoinTimer = 1;
				// The confirmation is shown locally before the command is sent.
				ChatManager.chatManager.AddMessage("Invite Sent to " + target.alias, null, Color.white, FontStyle.Bold);
				lobbyPlayerManager.localLobbyPM.CmdSendCrewInvite(target.gameObject);
			}
			else
				ChatManager.chatManager.AddMessage("You cannot invite so rapidly", null, Color.red, FontStyle.Bold);
		}
	}
}
