/*
 * A persistent chat window that lays out a fixed ring of Text lines, shows local and networked
 * messages, and handles slash commands. Typed text enters through SendChatMessage, which echoes it
 * with AddMessage and forwards it to the server. On the server, RecieveMessage either broadcasts
 * the text to clients or, for permitted senders, runs it through ParseCommand. AddMessage writes
 * into the slot chosen from the cursor and the pending redraw count, and OnGUI runs each pending
 * redraw, moving the cursor back one slot. The window lives only in the lobby and deathmatch
 * scenes, and in deathmatch it hides when its timer runs out.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class ChatManager : MonoBehaviour {
	
	/// <summary>
	/// Single instance; a second copy destroys its own root in Start.
	/// </summary>
	public static ChatManager chatManager;
	public	InputField 		ipf;
	private	int				_messages;
	private	int				maxMessages;
	/// <summary>
	/// Ring cursor into chatMessages: setting maxMessages wraps to 0 and -1 wraps to maxMessages-1,
	/// so steps of one stay in range. With 5 lines, setting -1 yields 4.
	/// </summary>
	public	int				message {
		set {
			if(value == maxMessages)
				_messages = 0;
			else if (value == -1)
				_messages = maxMessages-1;
			else
				_messages = value;
		}
		get {
			return _messages;
		}
	}
	/// <summary>
	/// When true, the chat hides once activeTimer drops below zero while the input is unfocused; it
	/// is set only on entering deathmatch.
	/// </summary>
	private			bool							fade;
	public			bool							mute;

	public			RectTransform[]	chatRects;
	public			Text[]					chatMessages;
	public 			RectTransform		messagesAnchor;
	public			GameObject			chatContainer;
	/// <summary>
	/// Set when T opened the input, so the next submission goes to the sender's team.
	/// </summary>
	private			bool						teamChat;
	private			float						activeTimer;
	private			float						activeTime = 6f;
	/// <summary>
	/// Keeps the Return that submitted a message from reopening the input; Update clears it after
	/// its key check.
	/// </summary>
	private			bool						justSubmitted;
	/// <summary>
	/// Count of lines added since the last OnGUI; each one is redrawn once and moves the cursor
	/// back one slot.
	/// </summary>
	int doRedrawChat = 0;

	// Use this for initialization
	void Start () {
		// Each Text comes from the matching rect, so chatRects needs at least as many entries as
		// chatMessages.
		for(int i = 0; i < chatMessages.Length; i++) {
			chatMessages[i] = chatRects[i].GetComponent<Text>();
		}
		if(chatManager == null) {
			chatManager = this;
		}
		else {
			// Destroying the whole root removes the duplicate's UI as well, and returning skips
			// subscription and persistence for it.
			Destroy(transform.root.gameObject);
			return;
		}
		SceneManager.activeSceneChanged += ChatSceneChanged;
		maxMessages 		= chatMessages.Length;
		AddMessage("Chat Initialized");
		// The root persists across scene loads, and ChatSceneChanged ends it outside the lobby and
		// deathmatch scenes.
		DontDestroyOnLoad(transform.root.gameObject);
	}
	public void ChatSceneChanged(Scene s1, Scene s2) {
		// Any other scene unsubscribes and destroys the chat root. Deathmatch turns fading on, and
		// the lobby turns it off.
		if(!(s2.name == "deathmatch" || s2.name == "multiplayerLobby") && chatManager != null) {
			SceneManager.activeSceneChanged -= ChatSceneChanged;
			Destroy(chatManager.transform.root.gameObject);
		}
		else if(s2.name == "deathmatch") {
			fade = true;
			chatManager.AddMessage(@"Loading deathmatch... Match will begin in 30 seconds if all players do not connect", null, Color.Lerp(Color.blue, Color.white, 0.2f), FontStyle.Bold);
		}
		else {
			fade = false;
		}
	}

	// Update is called once per frame
	void Update () {
		// The timer counts down only while the input is unfocused; once it is negative, the
		// container stays hidden until a message or keypress shows it.
		if(!ipf.isFocused && fade) {
			if(activeTimer < 0) {
				chatContainer.SetActive(false);
			}
			else {
				activeTimer -= Time.deltaTime;
			}
		}
		// Return opens general chat and T opens team chat, but not while typing, not right after a
		// submission and not while the input is selected.
		if((Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.T)) && !ipf.isFocused && !justSubmitted && EventSystem.current.currentSelectedGameObject != ipf.gameObject) {
			teamChat = Input.GetKeyDown(KeyCode.T);
			// The HUD is hidden while typing and restored by SendChatMessage.
			if(UI_HUDManager.HUDCanvas != null)
				UI_HUDManager.HUDCanvas.huds = UI_HUDManager.hudState.none;
			if(!chatContainer.activeSelf) {
				chatContainer.SetActive(true);
			}
			ipf.Select();
		}
		if(justSubmitted) {
			justSubmitted = false;
		}
	}

	/// <summary>
	/// Server-side entry for chat text; a null sender means the server itself. A line starting with
	/// '/' is a command, run only for the server or a sender with permissionLevel above 0 and
	/// otherwise dropped.
	/// </summary>
	public static void RecieveMessage(string m, GameObject sender, int team = -1) {
		lobbyPlayerManager lb = null;

		if(sender != null) {
			lb = sender.GetComponent<lobbyPlayerManager>();
		}

		if(m.StartsWith("/")) {
			//parse command
			if(lb == null || lb.permissionLevel > 0) {
				m = m.Substring(1);
				// Splits into at most three parts, so a2 keeps any further spaces, and missing
				// arguments become a single space: "kick bob now" gives kick, bob and now.
				string[] c = m.Split(new[] { ' ' }, 3);
				if(c.Length > 2)
					ParseCommand(c[0], c[1], c[2], lb);
				else if(c.Length > 1)
					ParseCommand(c[0], c[1], " ", lb);
				else if(c.Length > 0)
					ParseCommand(c[0], " ", " ", lb);
			}
		}
		else if(!chatManager.mute || (lb != null && lb.permissionLevel > 0)) {
			// While muted, only players with permission above 0 are relayed. A server's own message
			// (null sender) goes out through any lobby player.
			if(lb == null) lb = FindObjectOfType<lobbyPlayerManager>();
			if(lb != null) lb.RpcSendChatMessage(m, sender, team);
		}
	}

	/// <summary>
	/// The active scene decides which commands exist, and names match without regard to case.
	/// Players are found by the first alias that starts with a1, ignoring case. An unknown command
	/// does nothing.
	/// </summary>
	static void ParseCommand(string c, string a1, string a2, lobbyPlayerManager lb) {
		c = c.ToLower();
		switch(SceneManager.GetActiveScene().name) {
			case "multiplayerLobby":
				switch(c) {
					case "map":
						// Wraps the index into the map list: with 4 maps, "/map 6" selects map 2.
						// A non-numeric argument makes int.Parse throw.
						DMTeamManager.DMTM.ServerSetMap(int.Parse(a1) % DMManager.mainMenu.mapSelector.options.Count);
						break;
					case "setstrict":
						// The server's own line (no lobby player) goes out through any lobby player.
						if(lb == null) lb = FindObjectOfType<lobbyPlayerManager>();
						// Only 0, 1 or 2 are accepted; any other value changes nothing and sends
						// no message.
						if(a1 == "2") {
							DMTeamManager.DMTM.strictness = 2;
							if(lb != null) lb.RpcSendChatMessage("Lobby strictness set to 2", null, -1);

						}
						else if(a1 == "1") {
							DMTeamManager.DMTM.strictness = 1;
							if(lb != null) lb.RpcSendChatMessage("Lobby strictness set to 1", null, -1);
						}
						else if(a1 == "0") {
							DMTeamManager.DMTM.strictness = 0;
							if(lb != null) lb.RpcSendChatMessage("Lobby strictness set to 0", null, -1);
						}
						break;
					case "captain":
						// For captain, a1 is the alias prefix and a2 is the team number.
						int team = int.Parse(a2);
						foreach(NetworkLobbyPlayer n in ((NetworkLobbyManager)NetworkManager.singleton).lobbySlots) {
							if(n != null && n.GetComponent<lobbyPlayerManager>().alias.ToLower().StartsWith(a1.ToLower())) {
								DMTeamManager.DMTM.SmartRegisterCaptain(team, n.gameObject, n.GetComponent<lobbyPlayerManager>().playerShip);
								break;
							}
						}
						break;
					case "start":
						DMManager.mainMenu.launchDM();
						break;
					case "abandon":
						foreach(NetworkConnection n in NetworkServer.connections) {
							// Only the first player controller of each connection is checked.
							if(n != null && n.playerControllers[0].gameObject.GetComponent<lobbyPlayerManager>().alias.ToLower().StartsWith(a1.ToLower())) {
								DMTeamManager.DMTM.abandonPost(n.playerControllers[0].gameObject);
								break;
							}
						}
						break;
					case "mute":
						if(a1 == "0") {
							chatManager.mute = false;
						}
						else if(a1 == "1") {
							chatManager.mute = true;
						}
						break;
					case "kick":
						foreach(NetworkConnection n in NetworkServer.connections) {
							if(n != null && n.playerControllers[0].gameObject.GetComponent<lobbyPlayerManager>().alias.ToLower().StartsWith(a1.ToLower())) {
								n.Disconnect();
								break;
							}
						}
						break;
					case "mod":
						// Granting moderator needs permissionLevel 2 or more, while the server
						// itself (null lb) always may.
						if(lb != null && lb.permissionLevel < 2)
							return;
						foreach(NetworkConnection n in NetworkServer.connections) {
							if(n != null && n.playerControllers[0].gameObject.GetComponent<lobbyPlayerManager>().alias.ToLower().StartsWith(a1.ToLower())) {
								List<string> moderators = new List<string>(DMTeamManager.DMTM.serverInfo.moderators);
								// The first seven characters of the connection address are dropped
								// before it is stored.
								moderators.Add(n.address.Substring(7));
								DMTeamManager.DMTM.serverInfo.moderators = moderators.ToArray();
								DMTeamManager.DMTM.UpdateServerInfo();
								break;
							}
						}
						break;
					case "ban":
						foreach(NetworkConnection n in NetworkServer.connections) {
							if(n != null && n.playerControllers[0].gameObject.GetComponent<lobbyPlayerManager>().alias.ToLower().StartsWith(a1.ToLower())) {
								// The address is stored before the disconnect, and the server info
								// is updated afterwards.
								List<string> ban = new List<string>(DMTeamManager.DMTM.serverInfo.ipBans);
								ban.Add(n.address.Substring(7));
								DMTeamManager.DMTM.serverInfo.ipBans = ban.ToArray();
								n.Disconnect();
								DMTeamManager.DMTM.UpdateServerInfo();
								break;
							}
						}
						break;
					case "update":
						DMTeamManager.DMTM.UpdateServerInfo();
						break;
				}
				break;
			case "deathmatch":
				switch(c) {
					case "end":
						GMData.GMDataScript.matchTime = 100000;
						break;
					case "ban":
						foreach(NetworkConnection n in NetworkServer.connections) {
							// In deathmatch, aliases come from playerHP instead of
							// lobbyPlayerManager.
							if(n != null && n.playerControllers[0].gameObject.GetComponent<playerHP>().alias.ToLower().StartsWith(a1.ToLower())) {
								List<string> ban = new List<string>(DMTeamManager.DMTM.serverInfo.ipBans);
								ban.Add(n.address.Substring(7));
								DMTeamManager.DMTM.serverInfo.ipBans = ban.ToArray();
								n.Disconnect();
								DMTeamManager.DMTM.UpdateServerInfo();
								break;
							}
						}
						break;
					case "kick":
						foreach(NetworkConnection n in NetworkServer.connections) {
							if(n != null && n.playerControllers[0].gameObject.GetComponent<playerHP>().alias.ToLower().StartsWith(a1.ToLower())) {
								n.Disconnect();
								break;
							}
						}
						break;
				}
				break;
		}
	}

	/// <summary>
	/// Acts only when Return is down this frame; otherwise only the HUD step at the end runs.
	/// </summary>
	public void SendChatMessage(string m) {
		if(Input.GetKeyDown(KeyCode.Return)) {
			if(m.Length > 0) {
				// Slash text is handled locally by ParseLocalCommand and is still forwarded below,
				// so server commands go out too.
				if(m[0] == '/') {
					ParseLocalCommand(m.Substring(1));
				}
				else if(!teamChat || playercontrol.localPC == null) {
					AddMessage(m, lobbyPlayerManager.localLobbyPlayer);
				}
				else if(playercontrol.localPC.GetComponent<playerHP>().team == 0) {
					AddMessage(m, lobbyPlayerManager.localLobbyPlayer, c: Color.blue);
				}
				else {
					AddMessage(m, lobbyPlayerManager.localLobbyPlayer, c: Color.red);
				}
				if(NetworkClient.active) {
					// Build index 2 uses the lobby player's command. Other scenes send through the
					// player's commands component with the team, or -1 when not in team chat.
					if(SceneManager.GetActiveScene().buildIndex == 2) {
						lobbyPlayerManager.localLobbyPM.CmdSendChatMessage(m, lobbyPlayerManager.localLobbyPlayer);
					}
					else {
						playercontrol.localPC.GetComponent<commands>().CmdSendChatMessage(m, lobbyPlayerManager.localLobbyPlayer, teamChat ? playercontrol.localPC.GetComponent<playerHP>().team : -1);
					}
				}
				else if(NetworkServer.active) {
					// With only the server running, the text goes straight to RecieveMessage as
					// the server's own.
					RecieveMessage(m, null, -1);
				}
			}
			// Submitting resets the fade timer, clears the field and deselects it so a keypress
			// can reopen chat.
			activeTimer     = activeTime;
			ipf.text     = string.Empty;
			justSubmitted   = true;
			EventSystem.current.SetSelectedGameObject(null);
		}
		// The HUD is restored unless the local player is spectating.
		if(UI_HUDManager.HUDCanvas != null && !playercontrol.localPC.GetComponent<playercontrol>().spectating)
			UI_HUDManager.HUDCanvas.huds = UI_HUDManager.hudState.hud;
	}

	/// <summary>
	/// Client-side commands: in the lobby, getship builds the ship of the first Player-tagged
	/// object whose alias starts with the argument.
	/// </summary>
	public void ParseLocalCommand(string c) {
		string[] a = c.Split(new[] { ' ' }, 3);
		a[0] = a[0].ToLower();
		switch(SceneManager.GetActiveScene().name) {
			case "multiplayerLobby":
				switch(a[0]) {
					case "getship":
						{
							foreach(GameObject g in GameObject.FindGameObjectsWithTag("Player")) {
								if(a.Length > 1 && g.GetComponent<lobbyPlayerManager>().alias.ToLower().StartsWith(a[1].ToLower())) {
									DMTeamManager.DMTM.brManager.BuildShip(g.GetComponent<lobbyPlayerManager>().playerShip);
									break;
								}
							}
						}
						break;
				}
				break;
		}
	}



	/// <summary>
	/// One redraw runs per pending message, so several lines added in a frame each rotate the ring.
	/// </summary>
	void OnGUI() {
		while(doRedrawChat > 0) {
			RedrawChat();
			doRedrawChat--;
		}
	}
	

	/// <summary>
	/// Places each line from the cursor slot onward at rising offsets from messagesAnchor, each
	/// step half the previous line's height, then moves the cursor back one. With 5 lines, cursor 0
	/// puts slot 0 at the bottom and leaves the cursor at 4, so the next message goes into slot 4
	/// below it.
	/// </summary>
	void RedrawChat() {

		int index ;
		float yPos = 0;
		for(int i = 0; i < maxMessages; i++) {
			index = (i + message) % maxMessages;
			chatRects[index].anchoredPosition = new Vector2(0, yPos) + messagesAnchor.anchoredPosition;
			yPos+= chatRects[index].sizeDelta.y/2;
		}
		message--;
	}

	public Text AddMessage(string m, GameObject sender=null, Color? c = null, FontStyle f = FontStyle.Normal, bool isButton = false) {
		

		// The slot is the cursor minus the lines still waiting for a redraw, wrapped: with 5
		// lines, cursor 0 and one pending line, slot 4 is used.
		int i = ((message - doRedrawChat % chatMessages.Length) + chatMessages.Length) % chatMessages.Length;
		// Slots are reused, so a Button left from an earlier clickable line is removed unless this
		// line is a button.
		if(!isButton && chatMessages[i].GetComponent<Button>() != null) {
			Destroy(chatMessages[i].GetComponent<Button>());
		}
		if(!chatContainer.activeSelf) {
			chatContainer.SetActive(true);
		}
		// Extends visibility by at least activeTime, more for long text, capped at three times
		// activeTime: a 70-character message adds max(3+10, 6) = 13 seconds, with the total capped
		// at 18.
		activeTimer += Mathf.Max(3f + m.Length / 7f, activeTime);
		activeTimer = Mathf.Clamp(activeTimer, 0, activeTime * 3);
		string alias = string.Empty;
		if(sender != null) {
			// The sender needs a lobbyPlayerManager; its alias prefixes the text, and a sound
			// plays.
			alias = sender.GetComponent<lobbyPlayerManager>().alias + ": ";
			UIAudiomanager.UIAM.mouseover.Play();
		}
		chatMessages[i].text  	= alias + m;
		chatMessages[i].color 	= c.HasValue ? c.Value : Color.white;
		chatMessages[i].fontStyle = f;
		doRedrawChat++;
		// The line is returned so a clickable message can get its Button.
		return chatMessages[i];
	}
}
