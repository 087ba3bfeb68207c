using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Linq;

/// <summary>
/// The lobby player of one connection: its seat (team, captain, crew), alias, ship and list entry.
/// Its commands carry the client's lobby requests to DMTeamManager's server methods.
/// </summary>
public class lobbyPlayerManager : NetworkLobbyPlayer {

	public static GameObject					localLobbyPlayer;
	public static lobbyPlayerManager	localLobbyPM;

	// -1 means none; a captain has crew number -1, crew have 1.
	[SyncVar] public int	playerTeamNum = -1;
	[SyncVar] public int	playerCaptainNum = -1;
	[SyncVar] public int	playerCrewNum = -1;
	[SyncVar(hook = "SetAlias")] public string alias = string.Empty;
	public saveData2			playerShip;
	public PlayerBlock		playerBlockProto;
	public PlayerBlock		pb;
	private bool					lastReady;

	/// <summary>
	/// Read on the server: 2 for an admin, 1 for a moderator, else 0, matched like the ban list on
	/// the address without its first 7 characters.
	/// </summary>
	public int permissionLevel {
		get {
			if(connectionToClient == null || connectionToClient.address.Length < 7)
				return 0;
			string ip = connectionToClient.address.Substring(7);
			if(DMTeamManager.DMTM.serverInfo.admins.Contains(ip))
				return 2;
			if(DMTeamManager.DMTM.serverInfo.moderators.Contains(ip))
				return 1;
			return 0;
		}
	}

	void Awake() {
		// The player list entry, under the object tagged "playerList"; made at once so a redraw never
		// meets a player without one.
		pb = Instantiate(playerBlockProto, GameObject.FindGameObjectWithTag("playerList").transform, false);
		pb.lb = this;
		pb.nameTag.text = alias;
		DMTeamManager.DMTM.RedrawPlayerList();
	}

	public override void OnStartLocalPlayer() {
		localLobbyPlayer = gameObject;
		localLobbyPM = this;
		CmdSetAlias(PlayerPrefs.GetString("playerAlias", "defaultAlias"));
		if(localPlayer.localBottle != null)
			CmdSendShip(localPlayer.localBottle.shipFile);
		DMTeamManager.DMTM.RedrawPlayerList();
	}

	public override void OnClientReady(bool readyState) {
		DMTeamManager.DMTM.RedrawPlayerList();
	}

	void Update() {
		// The server learns of a ready change from the flag the lobby manager sets.
		if(isServer && readyToBegin != lastReady && DMTeamManager.DMTM != null) {
			lastReady = readyToBegin;
			DMTeamManager.DMTM.RedrawPlayerList();
			if(!DMTeamManager.DMTM.matchBegun)
				((lobbyOverrides)NetworkManager.singleton).CheckIfReady(this);
		}
	}

	public override void OnNetworkDestroy() {
		// A player who leaves the lobby gives up the seat.
		if(NetworkServer.active && DMTeamManager.DMTM != null && !DMTeamManager.DMTM.matchBegun)
			DMTeamManager.DMTM.abandonPost(gameObject);
	}

	void OnDestroy() {
		if(pb != null)
			Destroy(pb.gameObject);
	}

	public void setPosition(int captainNum, int crewNum, int teamNum) {
		playerCaptainNum = captainNum;
		playerCrewNum = crewNum;
		playerTeamNum = teamNum;
	}

	void SetAlias(string a) {
		alias = a;
		if(pb != null)
			pb.nameTag.text = a;
	}

	public void SetShip(saveData2 s) {
		playerShip = s;
	}

	[Command]
	public void CmdSetAlias(string a) {
		SetAlias(a);
	}

	[Command]
	public void CmdSendShip(saveData2 s) {
		SetShip(s);
	}

	[Command]
	public void CmdSendCaptainRequest(GameObject sender, int team, int captainNum) {
		DMTeamManager.DMTM.registerCaptain(sender, team, captainNum, sender.GetComponent<lobbyPlayerManager>().playerShip);
	}

	[Command]
	public void CmdSendSmartCaptainRequest(int team) {
		DMTeamManager.DMTM.SmartRegisterCaptain(team, gameObject, playerShip);
	}

	[Command]
	public void CmdSendLockRequest(bool locked) {
		DMTeamManager.DMTM.LockSlot(gameObject, locked);
	}

	[Command]
	public void CmdSendCrewRequest(int team, int captainNum) {
		DMTeamManager.DMTM.registerCrew(gameObject, team, captainNum);
	}

	[Command]
	public void CmdSpectate() {
		DMTeamManager.DMTM.abandonPost(gameObject);
	}

	[Command]
	public void CmdRequestRemoveAI(int team, int captainNum) {
		DMTeamManager.DMTM.emptyAISlot(team, captainNum);
	}

	[Command]
	public void CmdRequestAI(int team) {
		DMTeamManager.DMTM.SmartRegisterAICaptain(team);
	}

	[Command]
	public void CmdRequestAIShip(int team, int captainNum, int ship) {
		if(team >= 0 && team < 2 && captainNum >= 0 && captainNum < DMTeamManager.DMTM.teamCaptains[team].Length && DMTeamManager.DMTM.teamCaptains[team][captainNum] != null)
			DMTeamManager.DMTM.ChangeAIShip(team, captainNum, ship);
	}

	[Command]
	public void CmdKickCrew(GameObject target) {
		lobbyPlayerManager t = target != null ? target.GetComponent<lobbyPlayerManager>() : null;
		// Only the captain of the target's crew may kick it.
		if(t != null && t.playerCrewNum > 0 && playerCrewNum == -1 && t.playerTeamNum == playerTeamNum && t.playerCaptainNum == playerCaptainNum)
			DMTeamManager.DMTM.abandonPost(target);
	}

	[Command]
	public void CmdSendCrewInvite(GameObject target) {
		// Only a seated player invites to its ship.
		if(target != null && playerCaptainNum > -1)
			target.GetComponent<lobbyPlayerManager>().RpcReceiveCrewInvite(gameObject);
	}

	/// <summary>
	/// The invited player's client offers the invite as a chat line that joins the crew when clicked.
	/// </summary>
	[ClientRpc]
	public void RpcReceiveCrewInvite(GameObject inviter) {
		if(!isLocalPlayer || inviter == null)
			return;
		Text line = ChatManager.chatManager.AddMessage(inviter.GetComponent<lobbyPlayerManager>().alias + " invites you to their crew: click here to join", null, Color.green, FontStyle.Bold, true);
		Button b = line.GetComponent<Button>();
		if(b == null)
			b = line.gameObject.AddComponent<Button>();
		b.onClick.RemoveAllListeners();
		b.onClick.AddListener(() => DMTeamManager.DMTM.AcceptCrewInvite(inviter));
	}

	[Command]
	public void CmdSendChatMessage(string m, GameObject sender) {
		ChatManager.RecieveMessage(m, sender);
	}

	/// <summary>
	/// The sender has already shown its own message; team messages (team 0 blue, 1 red) reach only that team.
	/// </summary>
	[ClientRpc]
	public void RpcSendChatMessage(string m, GameObject sender, int team) {
		if(sender == localLobbyPlayer)
			return;
		if(team >= 0 && localLobbyPM != null && localLobbyPM.playerTeamNum != team)
			return;
		ChatManager.chatManager.AddMessage(m, sender, team == 0 ? Color.blue : team == 1 ? Color.red : Color.white);
	}
}
