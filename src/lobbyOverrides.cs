/*
 * Server-side lobby rules plus client disconnect handling. OnServerConnect turns away a connection
 * when the lobby is full or the scene is not the lobby. It also turns away banned addresses that
 * are not moderators or admins, and a second join within a second. Match start is left to
 * CheckIfReady, and late joiners in a running deathmatch are dropped. On disconnect the server
 * strips ship authority from the leaving pilot, and clients go back to the menus.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Linq;

public class lobbyOverrides : NetworkLobbyManager  {

    /// <summary>
    /// Set when a connection is admitted; Update clears it once pjTimer runs below zero.
    /// </summary>
    public bool playerJoining;
    private float pjTimer;

	/// <summary>
	/// The empty body replaces the base reaction to all players being ready, so the match starts
	/// only through CheckIfReady.
	/// </summary>
	public override void OnLobbyServerPlayersReady(){
	}

    public void Update(){
        if(playerJoining){
            pjTimer-=Time.deltaTime;
            if(pjTimer<0){
                playerJoining = false;
            }
        }
    }

	public override void OnServerDisconnect(NetworkConnection conn){
		// Any exception during the lookup is caught and logged so that the base disconnect
		// handling still runs.
		try{
			if (GMData.GMDataScript != null && GMData.GMDataScript.allAirships != null) {
				foreach (GameObject ship in GMData.GMDataScript.allAirships) {
					// Authority is removed from each ship whose pilot is this connection's first
					// player object.
					if (ship != null && ship.GetComponent<shipManager> ().pilot == conn.playerControllers [0].gameObject) {
						ship.GetComponent<NetworkIdentity> ().RemoveClientAuthority (conn);
					}
				}
			}
		}catch{
			print ("Error in DC");
		}
		base.OnServerDisconnect (conn);
	}

	public override void OnServerConnect(NetworkConnection conn){
		if (numPlayers >= maxPlayers) {
			conn.Disconnect ();
			return;
		}

		if (SceneManager.GetActiveScene ().name != "multiplayerLobby") {
			print("connection in battle");
			lobbyScene = playScene; // "delayed" disconnect when scene is changed.
			conn.Disconnect();
			return;
		}

		// The first seven characters of the address are dropped before matching. A ban applies
		// only if that address is in neither the moderators nor the admins list.
		if (DMTeamManager.DMTM.serverInfo.ipBans.Contains (conn.address.Substring (7)) & !DMTeamManager.DMTM.serverInfo.moderators.Contains (conn.address.Substring (7))
			& !DMTeamManager.DMTM.serverInfo.admins.Contains (conn.address.Substring (7))) {
			conn.Disconnect ();
			return;
		} else {
			// Only one admission is allowed per second; a connection arriving inside that window
			// is disconnected, not queued.
			if(!playerJoining){
                pjTimer = 1f;
                playerJoining = true;
                base.OnServerConnect(conn);
            } else {
                conn.Disconnect();
            }
		}
	}

	public void CheckIfReady(NetworkLobbyPlayer nlp){ 
		int readyPlayers = 0;
		int waitingPlayers = 0;
		foreach (NetworkLobbyPlayer NLP in lobbySlots) {
			// Only lobby players with a team number of 0 or above and a crew number below 0 are
			// counted.
			if (NLP != null && NLP.GetComponent<lobbyPlayerManager> ().playerTeamNum > -1 && NLP.GetComponent<lobbyPlayerManager>().playerCrewNum < 0) {
				if (NLP.readyToBegin) {
					readyPlayers += 1;
				} else {
					waitingPlayers += 1;
				}
			}
		}
        
		// The match needs at least two ready players, no waiting ones, and a lobby timer above 60.
		if (readyPlayers > 1 & waitingPlayers == 0 & DMTeamManager.DMTM.lobbyTimer > 60f) {
			DMTeamManager.DMTM.matchBegun = true;
			DMManager.mainMenu.launchDM ();
		}
	}

	/// <summary>
	/// Each game player made in the play scene is registered with its lobby player for the match start.
	/// </summary>
	public override bool OnLobbyServerSceneLoadedForPlayer(GameObject lobbyPlayer, GameObject gamePlayer){
		DMTeamManager.DMTM.readyPlayer(gamePlayer, lobbyPlayer);
		return true;
	}

	public override void OnLobbyStopHost(){
		base.OnLobbyStopHost ();
	}

	public override void OnServerReady (NetworkConnection conn){
		// In the deathmatch scene, a client that becomes ready after the match has started is
		// disconnected.
		if (SceneManager.GetActiveScene ().name == "deathmatch" && (GMData.GMDataScript != null) && (GMData.GMDataScript.matchStarted)) {
			print ("connected too late");
			conn.Disconnect ();
		} else
			base.OnServerReady (conn);
	}

	public override void OnLobbyServerSceneChanged(string sceneName){
		DMTeamManager.serverOnlyGame = true; //assume false, always true on server
		// The deathmatch is started here only when no players are counted on the network manager.
		if (sceneName == "deathmatch" && NetworkManager.singleton.numPlayers == 0){
			DMTeamManager.DMTM.GetComponent<DMTeamManager> ().startDMGame ();
		}
	}

	public override void OnClientDisconnect(NetworkConnection conn){
		// This applies only to pure clients, when no server is active in this process.
		if (SceneManager.GetActiveScene ().name == "multiplayerLobby" & !NetworkServer.active) {
			DMManager.mainMenu.unloadLobbyScene ();
		} else if (SceneManager.GetActiveScene ().name == "deathmatch" & !NetworkServer.active) {
			DMManager.mainMenu.toHangar ();// in case crew disconnects/dies while at a death screen 
		}
	}

}
