/*
 * Runs one match. Awake registers the component in static fields, reads the game mode and, when
 * maps are set, loads that map's terrain and spawn points. Start sets the player count and match
 * length for the mode, and for dm and escort it places capture beacons. Setting matchStarted to
 * true builds the per-team ship sets and the scoreboard, which AddScoreboardEntry then fills. Each
 * frame Update advances match time. The server checks capture points, disabled ships and
 * victoryReason flags and ends the match through TryToEnd, while clients redraw the timer and HUD.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.Networking;
using UnityEngine.UI;

public class GMData : MonoBehaviour {
	public List<GameObject> allAirships;
	/// <summary>
	/// Indexed by team 0 or 1. It stays null until StartUpOperations runs, which is why the
	/// contest, team-change and checkpoint methods test it for null first.
	/// </summary>
	public HashSet<shipManager>[] shipManagers;
	/// <summary>
	/// Indexed by team 0 or 1 and created in Awake. listAsAlive adds players and listAsDead removes
	/// them; an empty set can end the match.
	/// </summary>
	public HashSet<GameObject>[] livingPlayers;

	/// <summary>
	/// Once true, the dm, escort and siege branches of Update stop advancing time and checking
	/// victory.
	/// </summary>
	public bool matchover;

	/// <summary>
	/// Seconds since the scene began, summed from Time.deltaTime in Update. The server and each
	/// client keep their own count.
	/// </summary>
	public float matchTime;
	/// <summary>
	/// Siege replaces this 1200-second default with 600, and dm and escort derive it from the total
	/// team mass in Start.
	/// </summary>
	private float matchLength = 1200f;
	private bool _matchStarted;
	public bool matchStarted{
		get{return _matchStarted;}
		set{
			bool starting = value && !_matchStarted;
			_matchStarted = value;
			// Only a change to true runs the start-up steps (a host sets it as server and as client).
			if (starting) StartUpOperations();
		}
	}
	/// <summary>
	/// Cycles through spawn points 1 to 3 for the sand test keys. It is incremented before use, so
	/// the first press spawns at point 2.
	/// </summary>
	private int pointToSpawnAt = 1;

	/// <summary>
	/// Indexed by team. Each entry holds VictoryReason bits that team currently meets: destruction
	/// is set by DisabledCheck and capture by CheckCPContests.
	/// </summary>
	[SerializeField] private VictoryReason[] victoryReason = new VictoryReason[2];

	/// <summary>
	/// The values are separate bits, so one entry can hold both destruction and capture at once (2
	/// | 4 = 6).
	/// </summary>
	public enum VictoryReason{none=0, destruction=2, capture=4}

	public Transform ScoreboardContainer;
	public GameObject ScoreboardPlayerPrefab;
	[SerializeField] public Color blueTeamColor;
	[SerializeField] public Color redTeamColor;
	/// <summary>
	/// While this is -1, AddScoreboardEntry rejects every position, because any scp of 0 or more is
	/// at least -1 and any negative scp fails the other test. Start sets it before any entries are
	/// kept.
	/// </summary>
	public int matchSize = -1;
	public ScoreboardPlayer[] AllScoreboardEntries;
	/// <summary>
	/// One list per scoreboard position, appended in time order. Entries older than 30 seconds are
	/// merged into a single summary at index 0.
	/// </summary>
	public List<ScoreboardEntry>[] scoreBoard;
	public struct ScoreboardEntry{
		public GameObject target;

		//scoring stuff
		public float shipDamageDealt;
		public float shipDamageRepaired;
		public int playerKill;
		public float teamShipDamage;
		public int teamKill;
		public float timeStamp;
	}

	public static GameObject GMDataContainer;
	/// <summary>
	/// Assigned in Awake, so other scripts reach the most recently awakened instance through these
	/// static fields.
	/// </summary>
	public static GMData GMDataScript;

	public Text gameTimeText;

	/// <summary>
	/// Set in Start from NetworkServer.active. It selects the server branch of Update and gates the
	/// griefing kick and the escort point changes.
	/// </summary>
	private bool serverMode;

	public GameModesData.GameModes GameMode;
	[SerializeField] private spawnManager spm;
	public LayerCake lc;

	[SerializeField] private GameObject captureBeaconPrefab;
	[SerializeField] private GameObject redCaptureBeaconPrefab;
	[SerializeField] private GameObject blueCaptureBeaconPrefab;
	[SerializeField] private GameObject raceCheckpointPrefab;
	public MapCollection[] maps;
	[SerializeField] private Terrain terrain;

	/// <summary>
	/// position is the world point used for contest checks and escort path distances. t is only
	/// assigned in escort mode, where beacons 0 to 2 are visible objects.
	/// </summary>
	[System.Serializable] public struct CaptureBeacon{
		public Transform t;
		public Vector3 position;
		public int owner;//-1 nobody, 0 team0, 1, team1
		public SpriteRenderer sprite;
	}

	public CaptureBeacon[] captureBeacons;
	/// <summary>
	/// ChangeShipTeam sets this flag. On the server DisabledCheck consumes it, and it is the only
	/// method that clears it. On clients, and in the sand modes, the HUD is redrawn every frame
	/// while it is set.
	/// </summary>
	public bool checkForDisabled;

	//early end variables
	private bool quickEnding;
	/// <summary>
	/// Counts in opposite directions. The server counts up from 0 and ends the match after 30
	/// seconds, while a client counts down from 30 for display.
	/// </summary>
	private float quickEndTimer;

	void Awake(){
		GMDataContainer = gameObject;
		GMDataScript = this;

		// GetGameMode must come first, because ConfigureSpawns and the map lookup below both use
		// GameMode to choose data.
		GetGameMode();
		InitPlayerLists();
		ConfigureSpawns();

		if (maps.Length > 0){
			int mapNum = DMTeamManager.DMTM.serverInfo.map;

			// Selects the map prefab by game mode index first and then by the map number from the
			// server info.
			MapData mD = maps[(int)GameMode].maps[mapNum].GetComponent<MapData>();

			//set terrain
			terrain.terrainData = mD.heightmap;
			terrain.GetComponent<TerrainCollider>().terrainData = mD.heightmap;

			//configure the spawns
			spm.playerSpawn.transform.position = mD.startSpawn;
		}
	}

	// Use this for initialization
	private int winner = -1;
	/// <summary>
	/// The escort score. It starts at 150 of pointsToWin 300, so MoveEscort places the escort
	/// halfway along the path. Reaching 300 gives team 0 the win and reaching 0 gives team 1 the
	/// win.
	/// </summary>
	[SerializeField] private int victoryPoints = 150;
	private int pointsToWin = 300;
	private Vector3 desiredPosition;
	public TextAsset[] aiShips;
	/// <summary>
	/// Per-mode setup. Network modes take matchSize from the server's player count, while a client
	/// configures the menu for battle instead.
	/// </summary>
	void Start () {
		serverMode = NetworkServer.active;
		switch(GameMode){
		case(GameModesData.GameModes.multiSand):
			if (serverMode) GMDataScript.matchSize = NetworkManager.singleton.numPlayers;
			else DMManager.mainMenu.GetComponent<DMManager>().configureForBattle();
			
			UI_HUDManager.HUDCanvas.huds = UI_HUDManager.hudState.none;
			break;
		case(GameModesData.GameModes.sand):
			matchSize = 1; // the sand scoreboard's one slot
			matchStarted = true;
			UI_HUDManager.HUDCanvas.huds = UI_HUDManager.hudState.none;

			if (QuestManager.qm != null){
				QuestManager.qm.SetActiveQuest(1);
				QuestManager.qm.AdvanceQuest(1,-1); //advance the active quest
			}
			break;
		case(GameModesData.GameModes.dm):
			cpCheckTime = 180f;
			cpRadius = 150f;

			if (serverMode) GMDataScript.matchSize = NetworkManager.singleton.numPlayers;
			else DMManager.mainMenu.GetComponent<DMManager>().configureForBattle();

			GameObject obj;
			Vector3 v3Pos;
			Vector2[] coords = maps[(int)GameModesData.GameModes.dm].maps[DMTeamManager.DMTM.serverInfo.map].GetComponent<DMMapData>().captureBeacons;
			int j = 0;
			captureBeacons = new CaptureBeacon[coords.Length];
			// Each beacon is placed at the map's 2D coordinate, with y fixed at 180. The struct
			// copy keeps the same position for contest checks, and every beacon starts with owner
			// -1.
			foreach(Vector2 v2C in coords){
				obj = GameObject.Instantiate(captureBeaconPrefab);
				v3Pos = Vector3.zero;
				v3Pos.x = v2C.x;
				v3Pos.z = v2C.y;
				v3Pos.y = 180f;
				obj.transform.position = v3Pos;
				captureBeacons[j].sprite = obj.GetComponentInChildren<SpriteRenderer>();
				captureBeacons[j].position.x = v2C.x;
				captureBeacons[j].position.z = v2C.y;
				captureBeacons[j].position.y = v3Pos.y;
				captureBeacons[j].owner = -1;
				j++;
			}
			// Scales match length with the total mass of both teams. For example, a total of 30000
			// gives 0.5 × 600 + 600 = 900 seconds. A total of 60000 or more is clamped to 1200,
			// and 0 gives 600.
			matchLength = Mathf.Clamp((DMTeamManager.DMTM.tMass[0] + DMTeamManager.DMTM.tMass[1]) / 60000f*1200f/2 + 600, 600, 1200);
			UI_HUDManager.HUDCanvas.huds = UI_HUDManager.hudState.none;
			break;
		case(GameModesData.GameModes.siege):
			if (serverMode) GMDataScript.matchSize = NetworkManager.singleton.numPlayers;
			else DMManager.mainMenu.GetComponent<DMManager>().configureForBattle();

			matchLength = 600f;
			UI_HUDManager.HUDCanvas.huds = UI_HUDManager.hudState.none;
			break;
		case(GameModesData.GameModes.escort):
			cpCheckTime = 30f;
			cpRadius = 100f;

			if (serverMode) GMDataScript.matchSize = NetworkManager.singleton.numPlayers;
			else DMManager.mainMenu.GetComponent<DMManager>().configureForBattle();

			j = 0;
			Vector2[] checkpoints = maps[(int)GameModesData.GameModes.escort].maps[DMTeamManager.DMTM.serverInfo.map].GetComponent<EscortMapData>().path;

			captureBeacons = new CaptureBeacon[checkpoints.Length];
			// Beacons 0, 1 and 2 get the moving escort marker, the blue end at the first
			// checkpoint and the red end at the last. The path therefore needs at least three
			// checkpoints.
			obj = GameObject.Instantiate(captureBeaconPrefab);
			captureBeacons[0].sprite = obj.GetComponentInChildren<SpriteRenderer>();
			captureBeacons[0].t = obj.transform;
			obj = GameObject.Instantiate(blueCaptureBeaconPrefab);
			captureBeacons[1].sprite = obj.GetComponentInChildren<SpriteRenderer>();
			captureBeacons[1].t = obj.transform;
			captureBeacons[1].sprite.color = blueTeamColor;
			v3Pos = obj.transform.position;
			v3Pos.y = 190;
			v3Pos.x = checkpoints[0].x;
			v3Pos.z = checkpoints[0].y;
			obj.transform.position = v3Pos;
			obj = GameObject.Instantiate(redCaptureBeaconPrefab);
			captureBeacons[2].sprite = obj.GetComponentInChildren<SpriteRenderer>();
			captureBeacons[2].t = obj.transform;
			captureBeacons[2].sprite.color = redTeamColor;
			v3Pos = obj.transform.position;
			v3Pos.y = 190;
			v3Pos.x = checkpoints[checkpoints.Length-1].x;
			v3Pos.z = checkpoints[checkpoints.Length-1].y;
			obj.transform.position = v3Pos;

			// Fills position for every path point, overwriting indices 0 to 2 as well. Beacon 0's
			// struct then holds the first path point, while its transform t is the marker that
			// moves.
			foreach(Vector2 v2C in checkpoints){
				v3Pos = Vector3.zero;
				v3Pos.x = v2C.x;
				v3Pos.z = v2C.y;
				v3Pos.y = 180f;
				captureBeacons[j].position.x = v2C.x;
				captureBeacons[j].position.z = v2C.y;
				captureBeacons[j].position.y = v3Pos.y;
				captureBeacons[j].owner = -1;
				j++;
			}
			// MoveEscort computes desiredPosition from victoryPoints. The marker is then placed
			// there directly, whereas Update only eases it toward that point.
			CheckCPContests();
			MoveEscort();
			captureBeacons[0].t.position = desiredPosition;

			matchLength = Mathf.Clamp((DMTeamManager.DMTM.tMass[0] + DMTeamManager.DMTM.tMass[1]) / 60000f*1200f/2 + 600, 600, 1200);
			UI_HUDManager.HUDCanvas.huds = UI_HUDManager.hudState.none;
			break;
		}
	}

	/// <summary>
	/// Adds the scoreboard entry. scoreboard[playernumber][0...30] is the hashlist that we pull
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="scp">Scoreboard position.</param>
	/// <param name="target">Target.</param>
	/// <param name="type">Type.</param>
	/// <param name="f">The float value.</param>
	public void AddScoreboardEntry(GameObject sender, int scp, GameObject target, int type, float f = 0){
		// Rejects a null sender and any position outside 0 to matchSize-1. That also covers the -1
		// default of matchSize.
		if (sender == null || scp >= matchSize || scp < 0) return;
		//search
		ScoreboardEntry se; se = new ScoreboardEntry();
		se.timeStamp = Time.fixedTime; se.target = target;
		switch(type){
		case 0: //DmgDone
			se.shipDamageDealt += f;
			break;
		case 1: //DmgRepaired
			// Stores the negation of f, so a repair passed as a negative amount is kept as a
			// positive total.
			se.shipDamageRepaired += -f;
			break;
		case 2: //Kills
			// Self-kills count for nothing. A kill of the other team counts as playerKill, and a
			// kill of the same team counts as teamKill.
			if (sender != target){
				if (sender.GetComponent<playerHP>().team != target.GetComponent<playerHP>().team) se.playerKill++; else se.teamKill++;
			}
			break;
		case 3: //TeamShipDamage
			// On a client with a non-null target this condition is false, so team damage is only
			// recorded with a null target or on the server when the target root's teamSwapTimer is
			// negative.
			if (target == null || (serverMode && 
				target.transform.root.GetComponent<shipManager>().teamSwapTimer < 0)) //only insert meaningful values into the
				se.teamShipDamage += f; //if the target is an airship. if its a station or anything else we dont care.
			break;
		}
		scoreBoard[scp].Add(se);

		//search through entries older than 30 seconds
		float totShipDamage = 0; float totLifeServiced = 0; int kills = 0; int tkills = 0; float cringe = 0;int index = -1; int firstRecentIndex = -1;
		se = new ScoreboardEntry();
		foreach(ScoreboardEntry entry in scoreBoard[scp]){
			index++;
			// Entries older than 30 seconds are folded into one summary entry, while the totals
			// below still count every entry. firstRecentIndex marks the first recent entry.
			if (Time.fixedTime - entry.timeStamp > 30){
				se.shipDamageDealt += entry.shipDamageDealt;
				se.shipDamageRepaired += entry.shipDamageRepaired;
				se.playerKill += entry.playerKill;
				se.teamShipDamage += entry.teamShipDamage;
				se.teamKill += entry.teamKill;
			}else if (firstRecentIndex == -1) firstRecentIndex = index;
			totShipDamage += entry.shipDamageDealt;
			totLifeServiced += entry.shipDamageRepaired;
			kills += entry.playerKill;
			tkills += entry.teamKill;
			cringe += entry.teamShipDamage;
		}

		//prune the board
		if (firstRecentIndex > 0){
			// firstRecentIndex is never -1 here, because the entry just added is recent. It is 0
			// when nothing old lies before it. The summary keeps the oldest timestamp, so it stays
			// old and is folded again next time. For example, with entries [old, old, new], the
			// two old entries are replaced by one summary, giving [summary, new].
			se.timeStamp = scoreBoard[scp][0].timeStamp;
			scoreBoard[scp].RemoveRange(0,firstRecentIndex);
			scoreBoard[scp].Insert(0,se);
		}

		//display in ui. server doesnt technically call these RPCS but they are called in DMManager
		if (!serverMode || GameMode == GameModesData.GameModes.sand){
			// Updates the UI only on clients or in sand mode. The server skips it unless it is in
			// sand mode.
			AllScoreboardEntries[scp].shipDamage.text = ((int)totShipDamage).ToString();
			AllScoreboardEntries[scp].shipRepair.text = ((int)totLifeServiced).ToString();
			AllScoreboardEntries[scp].kills.text = kills.ToString();
		}

		//check to see if we need to ban people
		if (serverMode && (GameMode & (GameModesData.GameModes.dm | GameModesData.GameModes.escort)) > 0 && 
			tkills*400 + cringe - 500> totShipDamage + totLifeServiced + kills*400){
			// Kicks when team harm outweighs useful play by more than 500. For example, 2 team
			// kills and 100 team damage give 800 + 100 - 500 = 400. That player is disconnected if
			// their damage, repair and 400 per enemy kill add up to less than 400.
			sender.GetComponent<NetworkIdentity>().connectionToClient.Disconnect();
			print("kicked " + sender.GetComponent<playerHP>().alias + " for griefing");
		}
	}

	/// <summary>
	/// Runs once, when matchStarted first turns true. Ship sets and the scoreboard are built here
	/// from the airships and players present at that moment. dm and escort also announce when the
	/// points unlock.
	/// </summary>
	public void StartUpOperations(){
		FlagOnPosSync();
		switch(GameMode){
		case(GameModesData.GameModes.dm):
		case(GameModesData.GameModes.escort):
			DisableHUDCanvas();
			PrintPointUnlockTime();

			InitializeShipManagerArray();
			InitializeScoreBoard();
			break;
		case(GameModesData.GameModes.multiSand):
		case(GameModesData.GameModes.siege):
			DisableHUDCanvas();
			InitializeShipManagerArray();
			InitializeScoreBoard();
			break;
		case(GameModesData.GameModes.sand):
			InitializeShipManagerArray();
			InitializeScoreBoard();
			break;
		}
	}

	/// <summary>
	/// Only siege moves spawns. Its enemy spawns overwrite spawn points from index 4 on, so spawn
	/// point i+4 takes enemy spawn i.
	/// </summary>
	private void ConfigureSpawns(){
		switch(GameMode){
		case GameModesData.GameModes.siege:
			SiegeMapData mc = maps[DMTeamManager.DMTM.serverInfo.gameMode].maps[DMTeamManager.DMTM.serverInfo.map].GetComponent<SiegeMapData>();
			for (int i = 0; i < mc.enemySpawns.Length; i++){
				spm.spawnPoints[i+4].transform.position = mc.enemySpawns[i];
			}
			break;
		default:
			break;
		}
	}

	private void InitPlayerLists(){
		livingPlayers = new HashSet<GameObject>[2];
		livingPlayers[0] = new HashSet<GameObject>();
		livingPlayers[1] = new HashSet<GameObject>();
	}

	private void FlagOnPosSync(){
		if (playercontrol.localPC != null){
			playercontrol.localPC.GetComponent<syncPlayerPos>().matchStarted = true;
		}
	}

	private void DisableHUDCanvas(){
		// Hides the HUD only on a server with no local client, since no one views it there.
		if (NetworkServer.active & !NetworkClient.active) UI_HUDManager.HUDCanvas.gameObject.SetActive(false);
	}

	private void PrintPointUnlockTime(){
		if (ChatManager.chatManager != null){
			string timeText;
			// Shows the match time remaining when capture checks begin, as minutes:seconds. For
			// example, 900 - 180 = 720 shows "12:00".
			timeText = ((int)(matchLength - cpCheckTime)/60).ToString("D") + ":" + ((int)(matchLength - cpCheckTime)%60).ToString("D2");
			switch(GameMode){
			case GameModesData.GameModes.dm:
				ChatManager.chatManager.AddMessage("Capture all points or disable all enemies to win. Points unlock at " + timeText + ".",null,Color.white,FontStyle.Italic,false);
				break;
			case GameModesData.GameModes.escort:
				ChatManager.chatManager.AddMessage("Escort the center point or disable all enemies to win. Point unlocks at " + timeText + ".",null,Color.white,FontStyle.Italic,false);
				break;
			}
		}
	}

	/// <summary>
	/// Rebuilds both team sets from allAirships. Every airship needs a shipManager whose team is 0
	/// or 1.
	/// </summary>
	private void InitializeShipManagerArray(){
		shipManagers = new HashSet<shipManager>[2];
		shipManagers[0] = new HashSet<shipManager>();
		shipManagers[1] = new HashSet<shipManager>();

		shipManager sm;

		foreach (GameObject g in allAirships){
			sm = g.GetComponent<shipManager>();
			shipManagers[sm.team].Add(sm);
		}
	}

	/// <summary>
	/// Creates one row and one entry list per scoreboard position. Network modes use matchSize rows
	/// and sand mode uses one.
	/// </summary>
	private void InitializeScoreBoard(){
		switch(GameMode){
		case(GameModesData.GameModes.dm):
		case(GameModesData.GameModes.multiSand):
		case(GameModesData.GameModes.siege):
		case(GameModesData.GameModes.escort):
			AllScoreboardEntries = new ScoreboardPlayer[matchSize];
			scoreBoard = new List<ScoreboardEntry>[matchSize];
			for (int i = 0; i < scoreBoard.Length; i++){
				AllScoreboardEntries[i] = Instantiate(ScoreboardPlayerPrefab).GetComponent<ScoreboardPlayer>();
				AllScoreboardEntries[i].transform.SetParent(ScoreboardContainer,false);
				scoreBoard[i] = new List<ScoreboardEntry>();
			}

			// Fills rows from players with a commands component. Team 0 rows move to the top of
			// the container and team 1 rows to the bottom, which groups the teams. Positions
			// outside the row array are only logged.
			foreach (GameObject p in GameObject.FindGameObjectsWithTag("Player")){
				if (p.GetComponent<commands>() != null){
					int pos = p.GetComponent<commands>().scoreboardPosition;
					if (pos > -1 & pos < AllScoreboardEntries.Length){
						if (p.GetComponent<playerHP>().team == 0){
							AllScoreboardEntries[pos].bg.color = blueTeamColor;
							AllScoreboardEntries[pos].transform.SetAsFirstSibling();
						}else if (p.GetComponent<playerHP>().team == 1){
							AllScoreboardEntries[pos].bg.color = redTeamColor;
							AllScoreboardEntries[pos].transform.SetAsLastSibling();
						}
						AllScoreboardEntries[pos].name.text = p.GetComponent<playerHP>().alias;
					}else
						print("assigned out of bounds entry at " + pos);
				}
			}
            break;
        case (GameModesData.GameModes.sand):
			scoreBoard = new List<ScoreboardEntry>[1];
			AllScoreboardEntries = new ScoreboardPlayer[1];
			for (int i = 0; i < scoreBoard.Length; i++){
				AllScoreboardEntries[i] = Instantiate(ScoreboardPlayerPrefab).GetComponent<ScoreboardPlayer>();
				AllScoreboardEntries[i].transform.SetParent(ScoreboardContainer,false);
				scoreBoard[i] = new List<ScoreboardEntry>();
			}

			foreach (GameObject p in GameObject.FindGameObjectsWithTag("Player")){
				if (p.GetComponent<commands>() != null){
					int pos = p.GetComponent<commands>().scoreboardPosition;
					AllScoreboardEntries[pos].name.text = p.GetComponent<playerHP>().alias;
				}
			}
			break;
		}
	}

	private void GetGameMode(){
		// Leaves GameMode unchanged when there is no team manager.
		if (DMTeamManager.DMTM != null) 
			GameMode = (GameModesData.GameModes)DMTeamManager.DMTM.serverInfo.gameMode;
	}

	/// <summary>
	/// Receives the escort score and repositions the escort target so the client's marker follows
	/// the server's.
	/// </summary>
	public void SetVP(int vp){victoryPoints = vp; MoveEscort();}

	/// <summary>
	/// Client-side display of the early end. It starts a 30-second countdown in green if the local
	/// player's team is the winner w and in red otherwise. Passing false resets the timer and the
	/// colour.
	/// </summary>
	public void ToggleEarlyEndTimer(bool s, int w){
		//toggle boolean. if true, start a 30 second timer with the winning team.
		if (s){
			quickEnding = true;
			quickEndTimer = 30;
			if (w == playercontrol.localPC.GetComponent<playerHP>().team) gameTimeText.color = Color.green; else gameTimeText.color = Color.red;
		}else{
			quickEnding = false;
			quickEndTimer = 0;
			gameTimeText.color = Color.white;
		}
	}



	/// <summary>
	/// Removes the player from their team's living set. When that set becomes empty on a server
	/// during a started, unfinished match, the other team (1 - team) wins.
	/// </summary>
	public void listAsDead(GameObject deadPlayer){
		livingPlayers[deadPlayer.GetComponent<playerHP>().team].Remove(deadPlayer);

		//end game if no players left. for now, server only
		if (livingPlayers[deadPlayer.GetComponent<playerHP>().team].Count == 0 & !matchover & matchStarted & serverMode){
			DMTeamManager.DMTM.GetComponent<DMTeamManager>().endDeathmatch(1 - deadPlayer.GetComponent<playerHP>().team);
		}
	}
	public void listAsAlive(GameObject alivePlayer){
		livingPlayers[alivePlayer.GetComponent<playerHP>().team].Add(alivePlayer);
	}

	/// <summary>
	/// runs on server machine
	/// </summary>
	/// <param name="ship">Ship.</param>
	public void RemoveShip(GameObject ship){
		// Returns early whenever a local player control exists, so the tally below only runs on a
		// process without a local player.
		if (playercontrol.localPC != null){ //if theres a local playercontrol, we know its a client. dont run on server/client, do not pass go
			return;
		}
		allAirships.Remove(ship);
		shipManagers[1].Remove(ship.GetComponent<shipManager>()); //default to remove just to be safe
		shipManagers[0].Remove(ship.GetComponent<shipManager>());

		//tally up the number of ships each team has
		int[] shipCounts = new int[2];
		// Counts the remaining airships per team. Team 0 is checked first, so if both teams reach
		// zero, 1 - 0 makes team 1 the winner.
		foreach(GameObject g in allAirships){
			shipCounts[g.GetComponent<shipManager>().team]++;
		}
		int q = 0;
		//loop through teams, if a team has no airships, the other team wins
		foreach(int j in shipCounts){
			if (j <= 0){
				DMTeamManager.DMTM.GetComponent<DMTeamManager>().endDeathmatch(1-q);
				break;
			}
			q++;
		}
	}

	private void StartQuickEnd(int w){
		// Restarts the early end when none is running, or when one is running for a different team
		// than winner. Because & binds tighter than |, this reads (quickEnding && w != winner) ||
		// !quickEnding.
		if (quickEnding & w != winner | !quickEnding){
			quickEnding = true;
			quickEndTimer = 0;
			commands.cmds.RpcStartEarlyEnd(w);
		}
	}

	/// <summary>
	/// server only
	/// </summary>
	/// <param name="ship">Ship.</param>
	/// <param name="team">Team.</param>
	public void ChangeShipTeam(shipManager ship, int team){
		// Does nothing before the ship sets exist. A team other than 0 or 1 changes ship.team but
		// leaves the set membership unchanged. Setting checkForDisabled makes the next Update
		// re-evaluate destruction.
		if (shipManagers != null){
			ship.team = team;
			if (team == 0){shipManagers[1].Remove(ship); shipManagers[0].Add(ship);}
			else if (team == 1){shipManagers[0].Remove(ship); shipManagers[1].Add(ship);}
			checkForDisabled = true;
		}
	}

	void Update () {
		switch(GameMode){
		case(GameModesData.GameModes.sand):
		case(GameModesData.GameModes.multiSand):
			if (checkForDisabled) UI_HUDManager.HUDCanvas.RedrawVictoryHUD();
			if (GameMode == GameModesData.GameModes.sand){ //cheat code
				// Sand test keys. Each spawn waits until nothing on layer 8 lies within 30 units
				// of the chosen spawn point, which stops ships being spawned on top of each other.
				if (Input.GetKeyDown(KeyCode.Z)){ //spawn in ai ship
					pointToSpawnAt ++;
					if (pointToSpawnAt > 3) pointToSpawnAt = 1;
					if (!Physics.CheckSphere(spm.spawnPoints[pointToSpawnAt].transform.position,30,1 << 8)) {
						GameObject aiship = AirshipGenerator.FileToShip(AirshipGenerator.TextToSave(aiShips[Random.Range(0, aiShips.Length)].bytes),
							spm.spawnPoints[pointToSpawnAt].transform.position, 1, true, null);
						aiship.GetComponent<shipManager>().team = 1;
					}
				}
				if (Input.GetKeyDown(KeyCode.N)){ //spawn in your ship siege ship
					pointToSpawnAt ++;
					if (pointToSpawnAt > 3) pointToSpawnAt = 1;
					if (!Physics.CheckSphere(spm.spawnPoints[pointToSpawnAt].transform.position,30,1 << 8)){
						GameObject ship = AirshipGenerator.FileToShip(localPlayer.localBottle.shipFile,
							spm.spawnPoints[pointToSpawnAt].transform.position, 1, true, null);
						ship.GetComponent<shipManager>().team = 1;
					}
				}
				if (Input.GetKeyDown(KeyCode.M)){ //spawn in your ship as enemy
					pointToSpawnAt ++;
					if (pointToSpawnAt > 3) pointToSpawnAt = 1;
					if (!Physics.CheckSphere(spm.spawnPoints[pointToSpawnAt].transform.position,30,1 << 8)){
						GameObject ship = AirshipGenerator.FileToShip(localPlayer.localBottle.shipFile,
							spm.spawnPoints[pointToSpawnAt].transform.position, 0, true, null);
						ship.GetComponent<shipManager>().team = 0;
					}
				}
				if (Input.GetKeyDown(KeyCode.C)){ //respawn as your ship
					pointToSpawnAt ++;
					if (pointToSpawnAt > 3) pointToSpawnAt = 1;
					// Respawning always uses spawn point 0, even though pointToSpawnAt still
					// advances. It also requires the saved ship file to list at least one object.
					if (!Physics.CheckSphere(spm.spawnPoints[0].transform.position,30,1 << 8) && localPlayer.localBottle.shipFile.objID.Length > 0){
						GameObject ship = AirshipGenerator.FileToShip(localPlayer.localBottle.shipFile, 
							spm.spawnPoints[0].transform.position, 0, false, null);
						ChangeShipTeam(ship.GetComponent<shipManager>(),0);
						playercontrol.localPC.GetComponent<playercontrol>().activePlatform = null; //set parent platform to the homeship
						playercontrol.localPC.GetComponent<playercontrol>().homeShip = ship;
						if (ship.GetComponent<shipProps>().controlStation != null)
							playercontrol.localPC.transform.position = ship.GetComponent<shipProps>().controlStation.transform.TransformPoint(new Vector3(0,0.9f,0.9f));
					}
				}
			}
			break;
		case(GameModesData.GameModes.escort):
			// Moves the escort marker a deltaTime fraction of the remaining distance each frame,
			// so it eases toward desiredPosition and slows as it arrives. The goto then runs the
			// shared dm logic.
			captureBeacons[0].t.position = Vector3.Lerp(captureBeacons[0].t.position,desiredPosition,Time.deltaTime);
			goto case(GameModesData.GameModes.dm);
		case(GameModesData.GameModes.dm):
			if (!matchover){
				if (serverMode){
					if (checkForDisabled) DisabledCheck();
					matchTime += Time.deltaTime;
					// Nothing is contested before cpCheckTime. After that the threshold rises by 1
					// each time it is reached, so contests are checked about once per second of
					// match time.
					if (matchTime >= cpCheckTime){cpCheckTime += 1; CheckCPContests();}

					// After 30 seconds of a running early end, the server ends the match for the
					// recorded winner.
					if (quickEnding){
						quickEndTimer += Time.deltaTime;
						if (quickEndTimer > 30){
							matchover = true;
							DMTeamManager.DMTM.GetComponent<DMTeamManager>().endDeathmatch(winner);
						}
					}

					//check for some kind of victory conditions
					TryToEnd();
				}else{
					if (checkForDisabled) UI_HUDManager.HUDCanvas.RedrawVictoryHUD();
					matchTime += Time.deltaTime;
					if (matchTime >= cpCheckTime){cpCheckTime += 1; CheckCPContests();}

					//display match time
					if (quickEnding){
						// Clients show the early-end countdown in place of the remaining match
						// time. For example, 75.4 seconds displays "1:15".
						quickEndTimer -= Time.deltaTime;
						gameTimeText.text = ((int)quickEndTimer/60).ToString("D") + ":" + ((int)quickEndTimer%60).ToString("D2");
					}else{
						gameTimeText.text = ((int)(matchLength - matchTime)/60).ToString("D") + ":" + ((int)(matchLength - matchTime)%60).ToString("D2");
					}
				}
			}
			break;
		case(GameModesData.GameModes.siege):
			if (!matchover){
				if (serverMode){
					if (checkForDisabled) DisabledCheck();
					matchTime += Time.deltaTime;

					if (quickEnding){
						quickEndTimer += Time.deltaTime;
						if (quickEndTimer > 30){
							matchover = true;
							DMTeamManager.DMTM.GetComponent<DMTeamManager>().endDeathmatch(winner);
						}
					}

					//check for some kind of victory conditions
					TryToEnd();
				}else{
					if (checkForDisabled) UI_HUDManager.HUDCanvas.RedrawVictoryHUD();
					matchTime += Time.deltaTime;

					//display match time
					if (quickEnding){
						quickEndTimer -= Time.deltaTime;
						gameTimeText.text = ((int)quickEndTimer/60).ToString("D") + ":" + ((int)quickEndTimer%60).ToString("D2");
					}else{
						gameTimeText.text = ((int)(matchLength - matchTime)/60).ToString("D") + ":" + ((int)(matchLength - matchTime)%60).ToString("D2");
					}
				}
			}
			break;
		}
	}

	/// <summary>
	/// Drops the y component, so capture range is measured on the horizontal plane only.
	/// </summary>
	private Vector3 flatten = new Vector3(1f,0f,1f);
	/// <summary>
	/// Seconds before the first contest check. dm sets it to 180 and escort to 30 in Start.
	/// </summary>
	private float cpCheckTime = 180;
	private float cpRadius = 150;
	/// <summary>
	/// For example, with cpRadius 150, a point offset (90, any height, 120) is exactly 150 away and
	/// does not count as inside.
	/// </summary>
	private bool CPContains(Vector3 cp, Vector3 point){
		return Vector3.Scale(cp - point,flatten).magnitude < cpRadius;
	}
	private void CheckCPContests(){ //need owner var, server var
		bool[] teams = new bool[2];
		switch (GameMode){
		case (GameModesData.GameModes.dm):
			for (int j = 0; j < captureBeacons.Length; j++){
				CaptureBeacon cp = captureBeacons[j];
				teams = new bool[2];
				
				for (int i = 0; i < 2; i++){
					if (shipManagers != null){
						foreach (shipManager sm in shipManagers[i]){
							// A team contests a beacon if any of its ships is inside the radius
							// and has none of the grounded, clipped or pressureless flags. Those
							// flags mark a ship as disabled.
							if ((sm != null) && CPContains(cp.position,sm.GetComponent<syncPos>().netPosition) & (sm.shipState & (shipManager.disabledStatus.grounded | shipManager.disabledStatus.clipped | shipManager.disabledStatus.pressureless)) <= 0){teams[i] = true;}
						}
					}
				}
				// When neither team is present, a dm beacon keeps its last owner and colour. When
				// both teams are present, it reverts to no owner.
				if (teams[0] & teams[1]) {cp.sprite.color = Color.white; captureBeacons[j].owner = -1;}// both.
				else if (teams[0]) {cp.sprite.color = blueTeamColor; captureBeacons[j].owner = 0;}
				else if (teams[1]) {cp.sprite.color = redTeamColor; captureBeacons[j].owner = 1;}
			}
			//count 'em
			int victors = 0;int failures = 0;
			foreach(CaptureBeacon c in captureBeacons){
				if (c.owner == 0) victors ++;
				if (c.owner == 1) failures ++;
				
			}
			// A team gains the capture bit only while it owns every beacon. Losing any one beacon
			// clears the bit on the next check.
			if (failures == captureBeacons.Length) victoryReason[1] |= VictoryReason.capture; //big set
			else victoryReason[1] &= ~VictoryReason.capture; //clear
			if (victors == captureBeacons.Length) victoryReason[0] |= VictoryReason.capture; //big set
			else victoryReason[0] &= ~VictoryReason.capture; //clear
			break;
		case (GameModesData.GameModes.escort):
			teams = new bool[2];
				
			for (int i = 0; i < 2; i++){
				if (shipManagers != null){
					foreach (shipManager sm in shipManagers[i]){
						if ((sm != null) && CPContains(desiredPosition,sm.GetComponent<syncPos>().netPosition) & (sm.shipState & (shipManager.disabledStatus.grounded | shipManager.disabledStatus.clipped | shipManager.disabledStatus.pressureless)) <= 0){teams[i] = true;}
					}
				}
			}
			// Unlike dm, the escort beacon returns to no owner when no one is near it, and contest
			// checks use desiredPosition rather than a fixed point.
			if (teams[0] & teams[1]) {captureBeacons[0].sprite.color = Color.white; captureBeacons[0].owner = -1;}// both.
			else if (teams[0]) {captureBeacons[0].sprite.color = blueTeamColor; captureBeacons[0].owner = 0;}
			else if (teams[1]) {captureBeacons[0].sprite.color = redTeamColor; captureBeacons[0].owner = 1;}
			else {captureBeacons[0].sprite.color = Color.white; captureBeacons[0].owner = -1;} //neither
			// Each server check moves the score one point toward the team holding the escort. It
			// then recomputes the target and sends the score to clients through the RPC.
			if (serverMode && shipManagers != null){
				if (captureBeacons[0].owner == 0) {
					victoryPoints ++;
				}
				else if (captureBeacons[0].owner == 1) {
					victoryPoints --;
				}
				MoveEscort();
				commands.cmds.RpcSyncVictoryPoints(victoryPoints);
			}
			break;
		}
	}

	/// <summary>
	/// Finds the point that is victoryPoints/pointsToWin of the way along the polyline through the
	/// beacon positions. For example, two 100-unit segments with 150/300 give a fraction of 0.5.
	/// Segment 1 brings the running total only to 0.5, which is not past 0.5. Segment 2 takes it to
	/// 1.0, giving t = (1.0 - 0.5)/0.5 = 1, so the target is the middle beacon.
	/// </summary>
	private void MoveEscort(){
		float totaldist = 0; float dist = 0; float accum = 0;
		for (int i = 1; i < captureBeacons.Length; i++) totaldist += (captureBeacons[i].position-captureBeacons[i-1].position).magnitude;
		for (int i = 1; i < captureBeacons.Length; i++){
			dist = (captureBeacons[i].position-captureBeacons[i-1].position).magnitude/totaldist;
			accum += dist;
			// If the fraction is 1 or more, the sum never exceeds it and desiredPosition is left
			// unchanged.
			if (accum > (float)victoryPoints/pointsToWin){
				desiredPosition = Vector3.Lerp(captureBeacons[i].position,captureBeacons[i-1].position,(accum - (float)victoryPoints/pointsToWin)/dist);
				break;
			}
		}
	}

	private void CheckAtCheckPoint(){
		for (int i = 0; i < 2; i++){
			if (shipManagers != null){
				foreach (shipManager sm in shipManagers[i]){
					if (sm != null){
						// Uses each ship's own victoryPoints as the index of its next checkpoint.
						// It advances when the ship is active and within 30 units, so the index
						// must stay below the beacon count.
						if ((captureBeacons[sm.victoryPoints].position - sm.transform.position).magnitude < 30 & (sm.shipState & (shipManager.disabledStatus.grounded | shipManager.disabledStatus.clipped | shipManager.disabledStatus.pressureless)) <= 0) sm.victoryPoints ++;
					}
				}
			}
		}
	}

	private void DisabledCheck(){
		bool a = true; bool b = true;
		foreach(shipManager sm in shipManagers[0]){if (sm == null) continue;
			// A team counts as destroyed when it has no ship that is active, that is, free of all
			// three disabled flags. Null entries are skipped, and an empty set also counts as
			// destroyed.
			if ((sm.shipState & (shipManager.disabledStatus.grounded | shipManager.disabledStatus.clipped | shipManager.disabledStatus.pressureless)) <= 0){a = false; break;}}
		foreach(shipManager sm in shipManagers[1]){if (sm == null) continue;
			if ((sm.shipState & (shipManager.disabledStatus.grounded | shipManager.disabledStatus.clipped | shipManager.disabledStatus.pressureless)) <= 0){b = false; break;}}
		// Team 0 being destroyed gives team 1 the destruction bit, and the reverse holds as well.
		if (a)victoryReason[1] |= VictoryReason.destruction; //big set
		else victoryReason[1] &= ~VictoryReason.destruction; //clear
		if (b)victoryReason[0] |= VictoryReason.destruction; //big set
		else victoryReason[0] &= ~VictoryReason.destruction; //clear
		checkForDisabled = false;
	}

	/// <summary>
	/// Victory checks only start after 10 seconds. Destruction decides only when exactly one team
	/// is wiped out. A capture bit overrides destruction, and team 1's capture is applied last.
	/// </summary>
	private void TryToEnd(){
		if (matchTime > 10){
			int newWinner = -1;
			if (((victoryReason[0] & VictoryReason.destruction) > 0) ^ ((victoryReason[1] & VictoryReason.destruction) > 0)){
				if ((victoryReason[0] & VictoryReason.destruction) > 0) newWinner = 0; else newWinner = 1;}
			if ((victoryReason[0] & VictoryReason.capture) > 0) newWinner = 0;
			if ((victoryReason[1] & VictoryReason.capture) > 0) newWinner = 1;

			// The escort score ends the match at once. In dm and siege the score never changes
			// from 150, so neither branch fires there.
			if (victoryPoints >= pointsToWin){
				matchover = true; winner = 0;
				DMTeamManager.DMTM.GetComponent<DMTeamManager>().endDeathmatch(0);
				return;
			}else if (victoryPoints <= 0){
				matchover = true; winner = 1;
				DMTeamManager.DMTM.GetComponent<DMTeamManager>().endDeathmatch(1);
				return;
			}else{
				// A new candidate winner starts a 30-second early end. Losing every condition
				// cancels a running early end on clients and on the server.
				if (newWinner != winner){
                    if (newWinner != -1){
						StartQuickEnd(newWinner);
					}else if (quickEnding){
						commands.cmds.RpcEndEarlyEnd();
						quickEnding = false;
						quickEndTimer = 0;
					}
					winner = newWinner;
				}
			}

			//if matchtime is up, determine teams and end game
			if (matchTime > matchLength & !quickEnding){
				// Time expiry is ignored while an early end runs, so the early end decides the
				// match. In dm the team owning more beacons wins, and equal counts give a draw
				// (-1).
				matchover = true; //if enough time passes, count the points we have and count which team has more. if tied, tie.
				switch (GameMode){
				case GameModesData.GameModes.dm:
					int teams0 = 0; int teams1 = 0;
					foreach(CaptureBeacon cp in captureBeacons){
						if (cp.owner == 0) teams0++;
						if (cp.owner == 1) teams1++;
					}
					if (teams0 > teams1){ //team0 wins
						winner = 0;
						DMTeamManager.DMTM.GetComponent<DMTeamManager>().endDeathmatch(0);
					}else if (teams1 > teams0){ //team1 wins
						winner = 1;
						DMTeamManager.DMTM.GetComponent<DMTeamManager>().endDeathmatch(1);
					}else if (teams0 == teams1){ //draw
						DMTeamManager.DMTM.GetComponent<DMTeamManager>().endDeathmatch(-1);
					}
					break;
				// In siege, reaching the time limit always gives the win to team 1.
				case GameModesData.GameModes.siege: //attacking team wins
					winner = 1;
					DMTeamManager.DMTM.GetComponent<DMTeamManager>().endDeathmatch(1);
					break;
				case GameModesData.GameModes.escort: //just a tie i guess?
					DMTeamManager.DMTM.GetComponent<DMTeamManager>().endDeathmatch(-1);
					break;
				}
			}
		}
	}
}
