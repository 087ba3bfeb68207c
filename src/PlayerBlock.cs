/*
 * A lobby roster entry that sets its width by display mode and, when clicked, asks the server
 * through the local lobby player to join the shown player's crew. Any refusal is reported in chat.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class PlayerBlock : MonoBehaviour {
	public lobbyPlayerManager				lb;
	public CaptainButton						cb;
	public int											team;
	public int											captain;
	public Text											nameTag;
	public Image										nameTagBackground;
	public Image										isYouFlag;
	public RectTransform						rt;
	public int											md;


	/// <summary>
	/// Mode 0 sets the width to 150 and mode 1 to 140, keeping the current height; any other value
	/// is stored in md but leaves the size alone.
	/// </summary>
	public void SetMode(int m) {
		md = m;
		switch(m) {
			case 0:
				rt.sizeDelta = new Vector2(150, rt.sizeDelta.y);
				break;
			case 1:
				rt.sizeDelta = new Vector2(140, rt.sizeDelta.y);
				break;
		}
	}

	public void JoinCrew() {
		// Acts only for a block bound to a player whose captain number is zero or more, and only
		// in mode 0.
		if(lb != null && lb.playerCaptainNum >= 0 & md == 0) {
			if (!NetworkServer.active) {
				// Shared cooldown: requests pass only while JoinTimer is below zero, and setting
				// it to 1 blocks further requests until it falls again.
				if (DMTeamManager.DMTM.JoinTimer < 0) {
					if (lb != lobbyPlayerManager.localLobbyPM) {
						// isCrewLocked is indexed by team, then by captain number.
						if (!(DMTeamManager.DMTM.isCrewLocked[lb.playerTeamNum][lb.playerCaptainNum])) {
							DMTeamManager.DMTM.JoinTimer = 1;
							lobbyPlayerManager.localLobbyPlayer.GetComponent<lobbyPlayerManager>().CmdSendCrewRequest(lb.playerTeamNum, lb.playerCaptainNum);
						} else {
							ChatManager.chatManager.AddMessage("This crew is private", null, Color.red, FontStyle.Bold);
						}
					} else {
						ChatManager.chatManager.AddMessage("You cannot join your own crew", null, Color.red, FontStyle.Bold);
					}
				} else
					ChatManager.chatManager.AddMessage("You cannot change positions so rapidly", null, Color.red, FontStyle.Bold);
			}
			else {
				print("a server cannot join games");
			}
		}
	}
}
