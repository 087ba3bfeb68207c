/*
 * Drives the multiplayer lobby menu and keeps one instance alive across scene loads. host,
 * connect2IP and localSingle start a session, and host and connect2IP register the numbered
 * message handlers. whenConnectedDone then polls for the connection while connectingStatus
 * animates the indicator, and on success toggleMultiplayerOptions swaps the buttons by role.
 * unloadLobbyScene and refreshLobby go back to the multiplayerLobby scene. toHangar goes to scene
 * 0. Before loading, each of them shuts down the network manager and destroys the team manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.SceneManagement;
using System.Net;
using System.Net.Sockets;


public class DMManager : NetworkBehaviour {


	public GameObject teamManager;
	public ServerBrowser serverBrowser;


	public string IPTarget;
	public static NetworkClient thisClient;
	public GameObject allUIObjects;
	public GameObject multiplayerButtons;
	public GameObject disconnectButton;
	public GameObject attemptingConnectionButton;
	public GameObject ipField;
	public GameObject teamButtons;
	public GameObject matchStartButton;
	public Dropdown gameModeSelector;
	public Dropdown mapSelector;
	public GameObject toHangarButton;
	public GameObject readyUpButton;
	public InputField shipsPerTeamSlider;
	/// <summary>
	/// Set in Start and checked in Awake, so a menu that loads while a live one exists is
	/// destroyed.
	/// </summary>
	public static DMManager mainMenu;
	[SerializeField]
	private DMTeamManager dmtm;
	public GameObject[] captainSlots;
	public GameObject[] crewSlots;
	public RectTransform mismatchedVersionPopup;
	public bool publicServer;

	public class RejectPlayer: MessageBase{
		public int Reason;
		public RejectPlayer () { }


		public override void Serialize(NetworkWriter writer){
			writer.WritePackedUInt32((uint)Reason);
		}

		public override void Deserialize(NetworkReader reader)
		{
			Reason = (int)reader.ReadPackedUInt32();
		}
	}


	void Awake(){
		gameObject.SetActive (true);
		if (mainMenu != null) {
			Destroy (gameObject);
		}
	}

	void Start () {
		mainMenu = this;
		DMTeamManager.DMTM = dmtm;
		// Both the field and IPTarget start from the address saved by connect2IP, empty on first
		// run.
		ipField.GetComponent<InputField>().text = PlayerPrefs.GetString("lastIP", string.Empty);
		IPTarget = PlayerPrefs.GetString("lastIP", string.Empty);
		DontDestroyOnLoad (gameObject);
		// waitToResetLobby sets reHost before reloading the lobby, so the new menu lists the
		// server again with the saved public setting, which defaults to public.
		if (hostReset.reHost) {
			serverBrowser.TogglePublicHost (PlayerPrefs.GetInt ("public host", 1) == 1 ? true : false);
			serverBrowser.RegisterServerToList ();
		}
	}

	public void submitIP (string IP) {
		IPTarget = IP;
	}

	public void connect2IP() {
		NetworkClient.ShutdownAll ();
		if (!NetworkClient.active) {
			PlayerPrefs.SetString("lastIP", IPTarget);
			NetworkManager.singleton.networkAddress = IPTarget;
			// StartCoroutine runs the first poll at once, before StartClient, so that check finds
			// no active network and just waits 0.1 s.
			StartCoroutine ("whenConnectedDone", "client");
			thisClient = NetworkManager.singleton.StartClient();
			(NetworkManager.singleton.GetComponent<NetworkLobbyManager> ()).lobbyScene = string.Empty;
			// The same ids map to the same static handlers as in host; only the client registers
			// 109, the reject reason.
			thisClient.RegisterHandler(101, syncPos.OnShipPositionMsgServ2Client);
			thisClient.RegisterHandler(102, syncPos.OnShipPositionMsgClient2Serv);
			thisClient.RegisterHandler(106, syncRot.OnShipRotationMsgServ2Client);
			thisClient.RegisterHandler(107, syncRot.OnShipRotationMsgClient2Serv);
			thisClient.RegisterHandler(103, DMTeamManager.OnRequestLobbyState);
			thisClient.RegisterHandler(104, DMTeamManager.OnReceiveLobbyState);
			thisClient.RegisterHandler(108, DMTeamManager.OnReceiveLobbySize);
			thisClient.RegisterHandler(109, OnRejectReason);
			thisClient.RegisterHandler (110, commands.OnReceivePlayerPosFromServer);
		}
	}

	/// <summary>
	/// Only reason 0 gets its own log line; any reason stops the client.
	/// </summary>
	public static void OnRejectReason(NetworkMessage netMsg){
		RejectPlayer msg = netMsg.ReadMessage<RejectPlayer>();
		print ("rejected");
		switch (msg.Reason) {
		case 0:
			print ("disconnected due to mismatched version");
			break;
		}
		NetworkManager.singleton.StopClient ();
	}

	void beginClient(){
		if (menus.mainMenu != null) {
			menus.mainMenu.SetActive (false);
		}
		sideMenuManager.smm.CycleIndex (2);
		toggleMultiplayerOptions ();
	}

	public void localSingle(){
		if (!NetworkManager.singleton.isNetworkActive) { 
			StartCoroutine ("whenConnectedDone", "single");
			thisClient = NetworkManager.singleton.StartHost ();
		}
	}

	void beginSingle(){
		// Single player is a host limited to one connection, with the cursor locked and hidden for
		// play.
		NetworkManager.singleton.maxConnections = 1;
		Cursor.lockState = CursorLockMode.Locked;
		Cursor.visible = false;
		menus.mainMenu.SetActive (false);
		toggleMultiplayerOptions ();
	}

	public void launchDM(){
		// A public host also lists itself as in game and runs StartAnyway on the team manager: the
		// match starts 45 s after the scene change even if some players never ready in the battle.
		if (serverBrowser.hostPublic) {
			serverBrowser.ig = true;
			serverBrowser.RegisterServerToList ();
			DMTeamManager.DMTM.skipAnyway = false;
			DMTeamManager.DMTM.StartCoroutine (DMTeamManager.DMTM.StartAnyway ());
		}
		// ServerChangeScene moves the server and its clients to the lobby manager's playScene; the
		// menu is only deactivated, so refreshLobby can turn it back on.
		NetworkManager.singleton.GetComponent<NetworkManager>().ServerChangeScene (NetworkManager.singleton.GetComponent<NetworkLobbyManager> ().playScene);
		gameObject.SetActive (false);
	}

	public void refreshLobby(){
		// Coroutines cannot start on an inactive object, so the menu is reactivated first.
		gameObject.SetActive (true);
		StartCoroutine (waitToResetLobby ());
	}

	/// <summary>
	/// After 5 s, disconnect queues this object for destruction, but Destroy is deferred, so the
	/// rest of the coroutine still runs. It then sets reHost for the reloaded lobby's Start.
	/// </summary>
	IEnumerator waitToResetLobby(){
		yield return new WaitForSeconds (5);
		disconnect ();
		Destroy (DMTeamManager.DMTM);
		SceneManager.LoadScene ("multiplayerLobby");
		hostReset.reHost = true;
		Destroy (this.gameObject);
	}

	public void host(){
		// The public choice is stored so Start can reuse it when the lobby is hosted again.
		if (serverBrowser.hostPublic) {
			PlayerPrefs.SetInt ("public host", 1);
		} else {
			PlayerPrefs.SetInt ("public host", 0);
		}
		if (!NetworkServer.active) {
			StartCoroutine ("whenConnectedDone", "host");
			(NetworkManager.singleton.GetComponent<NetworkLobbyManager> ()).lobbyScene = SceneManager.GetActiveScene ().name;
			NetworkManager.singleton.StartServer();
			NetworkServer.RegisterHandler(101, syncPos.OnShipPositionMsgServ2Client);
			NetworkServer.RegisterHandler(102, syncPos.OnShipPositionMsgClient2Serv);
			NetworkServer.RegisterHandler(106, syncRot.OnShipRotationMsgServ2Client);
			NetworkServer.RegisterHandler(107, syncRot.OnShipRotationMsgClient2Serv);
			NetworkServer.RegisterHandler(103, DMTeamManager.OnRequestLobbyState);
			NetworkServer.RegisterHandler(104, DMTeamManager.OnReceiveLobbyState);
			NetworkServer.RegisterHandler(108, DMTeamManager.OnReceiveLobbySize);
			NetworkServer.RegisterHandler (110, commands.OnReceivePlayerPosFromServer);
		}
	}

	void beginHost(){
		// A host takes up to 64 connections; single player uses 1.
		NetworkManager.singleton.maxConnections = 64;
		sideMenuManager.smm.CycleIndex (2);
		toggleMultiplayerOptions ();
	}
	/// <summary>
	/// Returns the first IPv4 address found for this machine's host name, or an empty string when
	/// there is none.
	/// </summary>
	public string GetLocalIP(){
		IPHostEntry host;
		string localIP = string.Empty;
		host = Dns.GetHostEntry(Dns.GetHostName());
		foreach (IPAddress ip in host.AddressList) {
			if (ip.AddressFamily == AddressFamily.InterNetwork) {
				localIP = ip.ToString ();
				break;
			}
		}
		print (localIP);
		return localIP;
	}

	/// <summary>
	/// Polls every 0.1 s. Host waits for NetworkServer.active, client waits for IsClientConnected,
	/// and single finishes once the network is active. On success it runs the matching begin method
	/// and hides the indicator.
	/// </summary>
	IEnumerator whenConnectedDone(string gameType){
		StartCoroutine ("connectingStatus");
		int timeout = 0;
		while (true) {
			timeout++;
			if ((NetworkManager.singleton.isNetworkActive)&&(timeout <= 100)) {
				switch (gameType) {
				case "host":
					if (NetworkServer.active) {
						beginHost ();
						attemptingConnectionButton.SetActive (false);
						yield break;
					}
					break;
				case "single":
					beginSingle ();
					attemptingConnectionButton.SetActive (false);
					yield break;
				case "client":
					if (NetworkManager.singleton.IsClientConnected ()) {
						beginClient ();
						attemptingConnectionButton.SetActive (false);
						yield break;
					}
					break;
				}
			}
			else if(timeout> 100){
				attemptingConnectionButton.SetActive (false);
				StopCoroutine ("connectingStatus");
				sideMenuManager.smm.CycleIndex (0);
				switch (gameType) {
				case "client":
					ChatManager.chatManager.AddMessage ("Could not connect to server: may be offline or on an unconfigured network", null, Color.red, FontStyle.Italic, false);
					NetworkManager.singleton.StopClient ();
					break;
				}
				yield break;
			}
			yield return new WaitForSeconds (0.1f);
		}
	}

	/// <summary>
	/// Cycles the indicator's third child label through Connecting with zero to three dots every
	/// 0.5 s until stopped.
	/// </summary>
	IEnumerator connectingStatus(){
		attemptingConnectionButton.SetActive(true);
		string tickTock = "Connecting";
		attemptingConnectionButton.transform.GetChild (2).GetComponent<Text> ().text = tickTock;
		while (true) {
			switch (tickTock) {
			case "Connecting":
				tickTock = "Connecting.";
				break;
			case "Connecting.":
				tickTock = "Connecting..";
				break;
			case "Connecting..":
				tickTock = "Connecting...";
				break;
			case "Connecting...":
				tickTock = "Connecting";
				break;
			}
			attemptingConnectionButton.transform.GetChild (2).GetComponent<Text> ().text = tickTock;
			yield return new WaitForSeconds (0.5f);
		}
	}

	/// <summary>
	/// Every setting uses the panel's state before the flip at the end: when the panel was visible,
	/// the disconnect, start or ready button shows as the panel hides. Clients get grey mode and
	/// map selectors at 0.4 brightness with full alpha and no hover scaling; the host gets them
	/// interactable.
	/// </summary>
	void toggleMultiplayerOptions(){
		disconnectButton.SetActive (multiplayerButtons.activeSelf);
		if (NetworkServer.active) {
			matchStartButton.SetActive (multiplayerButtons.activeSelf);
			gameModeSelector.interactable = true;
			mapSelector.interactable = true;
			readyUpButton.SetActive (false);
		} else {
			readyUpButton.SetActive (multiplayerButtons.activeSelf);
			gameModeSelector.targetGraphic.color = (Color.white * 0.4f) + Color.black;
			mapSelector.targetGraphic.color = (Color.white * 0.4f) + Color.black;
			Destroy (gameModeSelector.GetComponent<ScaleOnMouseover> ());
			Destroy (mapSelector.GetComponent<ScaleOnMouseover> ());
		}
		multiplayerButtons.SetActive (!multiplayerButtons.activeSelf);
	}

	public void disconnect(){
		unloadLobbyScene ();
	}

	public void ClientStopHandler (){
		switch(SceneManager.GetActiveScene().buildIndex)
		{
		case 3:
			break;
		case 2:
			break;
		}
	}

	public void ServerStopHandler (){
		switch(SceneManager.GetActiveScene().buildIndex)
		{
		case 3:
			break;
		case 2:
			break;
		}
	}

	/// <summary>
	/// Stops the host and destroys the local player with its saved ship node, the tagged network
	/// object and the team manager, then loads scene 0.
	/// </summary>
	public void toHangar(){
		gameObject.SetActive (true);
		NetworkManager.singleton.StopHost ();
		if (localPlayer.localBottle != null && localPlayer.localBottle.GetComponent<localPlayer> ().savedAirship != null && localPlayer.localBottle.GetComponent<localPlayer> ().savedAirship.shipNode != null) {
			Destroy (localPlayer.localBottle.GetComponent<localPlayer> ().savedAirship.shipNode);
			Destroy (localPlayer.localBottle);
		} else if (localPlayer.localBottle != null) {
			Destroy (localPlayer.localBottle);
		}
		// With reHost cleared, a later lobby's Start does not list the server again.
		hostReset.reHost = false;
		Cursor.lockState = CursorLockMode.Locked;
		Cursor.visible = false;
		NetworkManager.Shutdown ();
		NetworkManager.Shutdown ();
		// The lobby manager's own dontDestroyOnLoad flag is cleared before it is destroyed, so it
		// does not carry over into the next scene.
		if (GameObject.FindGameObjectWithTag ("network") != null) {
			GameObject.FindGameObjectWithTag ("network").GetComponent<NetworkLobbyManager> ().dontDestroyOnLoad = false;
			GameObject.Destroy (GameObject.FindGameObjectWithTag ("network"));
		}
		if (localPlayer.localBottle != null) {
			if (localPlayer.localBottle.savedAirship != null) {
				Destroy (localPlayer.localBottle.savedAirship.shipNode);
			}
			Destroy (localPlayer.localBottle.gameObject);
		}
		if (DMTeamManager.DMTM != null) {
			Destroy (DMTeamManager.DMTM.gameObject);
		}
		SceneManager.LoadScene (0);
		// The object is kept through the load so loadLastShip can run in scene 0; that coroutine
		// destroys it when done.
		DontDestroyOnLoad (gameObject);
		StartCoroutine (loadLastShip ());
	}

	public void unloadLobbyScene () {
		print ("unloading scene");
		// Destroying this object makes mainMenu compare equal to null, so the menu in the reloaded
		// scene passes Awake's check.
		NetworkManager.singleton.StopHost ();
		NetworkManager.Shutdown ();
		NetworkManager.Shutdown ();
		if (DMTeamManager.DMTM != null) {
			Destroy (DMTeamManager.DMTM.gameObject);
		}
		GameObject g = GameObject.FindGameObjectWithTag ("network");
		if (g != null) {
			g.GetComponent<NetworkLobbyManager> ().dontDestroyOnLoad = false;
			Destroy (g);
		}
		Destroy (gameObject);
		SceneManager.LoadScene ("multiplayerLobby");
	}

	/// <summary>
	/// Hides the lobby controls and the whole UI root, and turns on toHangarButton, when a battle
	/// starts.
	/// </summary>
	public void configureForBattle(){
		teamButtons.SetActive (false);
		disconnectButton.SetActive (false);
		multiplayerButtons.SetActive (false);
		toHangarButton.SetActive (true);
		readyUpButton.SetActive (false);
		allUIObjects.SetActive (false);
	}

	/// <summary>
	/// Waits one frame so the loaded scene's garage exists. It then shows the name saved under
	/// lastShip, runs hardLoad(false) and selects the matching dropdown entry; with no match, only
	/// the caption is set.
	/// </summary>
	IEnumerator loadLastShip () {
		yield return true;
		garage.garageObj.GetComponent <garage>().nameLoader.GetComponent<Dropdown> ().captionText.text = PlayerPrefs.GetString ("lastShip");
		garage.garageObj.GetComponent <garage>().hardLoad (false);
		int i = 0;
		foreach (Dropdown.OptionData f in garage.garageObj.GetComponent <garage> ().nameLoader.GetComponent<Dropdown> ().options) {
			if (f.text == PlayerPrefs.GetString ("lastShip")) {
				garage.garageObj.GetComponent <garage> ().nameLoader.GetComponent<Dropdown> ().value = i;
				garage.garageObj.GetComponent <garage> ().nameLoader.GetComponent<Dropdown> ().captionText.text = PlayerPrefs.GetString ("lastShip");
				break;
			}
			i++;
		}
		Destroy (gameObject);
	}


}
