/*
 * Runs a two-team lobby and the start of a match. Each team has shipsPerTeam captain seats, each
 * held by a player or an AI object, with a crew set of up to four, a crew lock and a saved ship
 * whose block masses feed a per-team total. Seat changes are applied locally and, on the server,
 * mirrored to clients through ClientRpc methods; the ones that seat or unseat players return early
 * on the server itself. Joining clients send message 103 and receive 108 with size, mode and map,
 * then one 104 per other player and per AI captain. On launch, ready players are paired with game
 * players, ships spawn one by one, crews board, and everyone is released together.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Networking;
using Random = UnityEngine.Random;

public class DMTeamManager : NetworkBehaviour
{
  /// <summary>
  /// Single instance set in Awake; the static message handlers and other code reach the lobby
  /// through it, and a later Awake replaces the reference.
  /// </summary>
  public static DMTeamManager DMTM;
  public static bool serverOnlyGame = false;

  public BackgroundManager brManager;
  
  //For team containers, it goes 0-3 for team 1 and 4-7 for team 2
  public GameObject[] t1containers;
  public GameObject[] t2containers;

  /// <summary>
  /// Captain seats per team, sized to shipsPerTeam by InitDMTM; a seat is null when empty, a lobby
  /// player object, or an object tagged "ai".
  /// </summary>
  public GameObject[] t1Captains;
  public GameObject[] t2Captains;
  /// <summary>
  /// One crew set per captain seat; registerCrew caps each set at four members.
  /// </summary>
  public HashSet<GameObject>[] t1Crews;
  public HashSet<GameObject>[] t2Crews;

  /// <summary>
  /// teamCaptains[0] and [1] are the same arrays as t1Captains and t2Captains, and teamCrews
  /// likewise shares t1Crews and t2Crews, so writes through either name are seen by both.
  /// </summary>
  public GameObject[][] teamCaptains;
  public HashSet<GameObject>[][] teamCrews;
  /// <summary>
  /// Private-crew flag per team and seat; always four entries per team, which covers the clamp of
  /// shipsPerTeam to at most 4.
  /// </summary>
  public bool[][] isCrewLocked;
  public int shipsPerTeam;

  /// <summary>
  /// Saved ship per seat, flattened as seat + team * shipsPerTeam; with shipsPerTeam 3, team 1 seat
  /// 2 is index 5. A null entry, or one with no objID or an empty objID, means no ship is spawned
  /// for that seat.
  /// </summary>
  public saveData2[] captainShips;
  public ServerInfo serverInfo;

  public GameObject AIOptions;
  public GameObject kickPlayerOptions;
  public GameObject invitePlayerOptions;
  public Toggle lockToggle;
  /// <summary>
  /// Throttle for position and lock requests: each accepted request sets it to 1 and Update counts
  /// it down, so the next request is allowed once it drops below zero, about one second later.
  /// </summary>
  public float JoinTimer = 1;
  public int strictness = 0;
  /// <summary>
  /// Set when the countdown launches the match or StaggerStart begins; it stops the countdown in
  /// Update.
  /// </summary>
  public bool matchBegun = false;

  /// <summary>
  /// Map names per mode, indexed by the stored serverInfo.gameMode minus one, used to fill the map
  /// dropdown.
  /// </summary>
  public List<string>[] gameModeMaps;
  public Text timerDisplay;
  
  /// <summary>
  /// Seconds counted while the network is active and the match has not begun; the lobby runs 300
  /// seconds and readyUp needs more than 60.
  /// </summary>
  public float lobbyTimer;

  public int startAtTime = 0;

  private void Awake()
  {
    // Set before InitDMTM so anything reached during setup already finds this instance.
    DMTM = this;
    InitDMTM();

    // Four modes; the stored gameMode is one higher than the index here, so gameMode 3 uses entry
    // 2, the list holding the siege map.
    gameModeMaps = new List<string>[4];
    gameModeMaps[0] = new List<string>();
    gameModeMaps[0].Add("Cauldron");
    gameModeMaps[0].Add("Ridgeline");

    gameModeMaps[1] = new List<string>(); 
    gameModeMaps[1].Add("Cauldron");

    gameModeMaps[2] = new List<string>(); 
    gameModeMaps[2].Add("Siege 1");

    gameModeMaps[3] = new List<string>();
    gameModeMaps[3].Add("Cauldron");

    //get rid of dummy ai ships
    foreach (GameObject go in GameObject.FindGameObjectsWithTag("ai"))
    {
      // Objects tagged "ai" found when this object wakes are removed, so the MaxAI count and the
      // seat checks, which search by that tag, start from zero.
      Destroy(go);
    }
  }

  /// <summary>
  /// Total block mass registered per team, kept up to date by RegisterShip and abandonPost adding
  /// and subtracting each ship's parts.
  /// </summary>
  public float[] tMass = new float[2];
  [SerializeField] private RectTransform massBalance;
  [SerializeField] private Text t1MassText;
  [SerializeField] private Text t2MassText;

  private void Update()
  {
    if (!matchBegun)
    {
      if (NetworkManager.singleton.isNetworkActive)
      {
        // Counts only while a network session is active, so an idle menu does not run down the
        // lobby.
        lobbyTimer += Time.deltaTime;

        // Shows the time left as minutes:seconds from the truncated remainder; at lobbyTimer 125.4
        // the remainder is 174, shown as 2:54.
        timerDisplay.text = ((int)(300 - lobbyTimer) / 60).ToString("D") + ":" +
                            ((int)(300 - lobbyTimer) % 60).ToString("D2");

        // Only the server acts at the deadline; clients just display the countdown.
        if (lobbyTimer > 300 && isServer)
        {
          int t1Filled = 0;
          int t2Filled = 0;

          // A captain here is a lobby slot with a team of 0 or more and a crew number below zero.
          // AI captains are not lobby slots, so a team seated only by AI counts as empty, and any
          // team number other than 0 counts toward the second team.
          foreach (NetworkLobbyPlayer l in ((NetworkLobbyManager)NetworkManager.singleton).lobbySlots)
          {
            if (l != null)
            {
              if (l.GetComponent<lobbyPlayerManager>().playerTeamNum > -1 &&
                  l.GetComponent<lobbyPlayerManager>().playerCrewNum < 0)
              {
                if (l.GetComponent<lobbyPlayerManager>().playerTeamNum == 0)
                {
                  t1Filled++;
                }
                else
                {
                  t2Filled++;
                }
              }
            }
          }

          // Both teams need at least one captain counted from lobby slots (in siege only the first:
          // the second takes no player captain); otherwise the lobby is aborted with -2.
          if ((t2Filled > 0 | serverInfo.gameMode == 3) & t1Filled > 0)
          {
            matchBegun = true;
            DMManager.mainMenu.launchDM();
          }
          else
          {
            endDeathmatch(-2);
          }
        }
      }
    }
    if (JoinTimer >= 0) JoinTimer -= Time.deltaTime;
  }

  /// <summary>
  /// Rebuilds every seat, crew and ship array from shipsPerTeam and resets team mass, dropping all
  /// earlier seat data; callers empty the seats first so AI objects and UI labels are not left
  /// behind.
  /// </summary>
  void InitDMTM()
  {
    tMass = new float[2];
    t1Captains = new GameObject[shipsPerTeam];
    t2Captains = new GameObject[shipsPerTeam];

    t1Crews = new HashSet<GameObject>[t1Captains.Length];
    t2Crews = new HashSet<GameObject>[t2Captains.Length];
    
    for (int i = 0; i < t1Crews.Length; i++)
    {
      t1Crews[i] = new HashSet<GameObject>();
    }

    for (int i = 0; i < t2Crews.Length; i++)
    {
      t2Crews[i] = new HashSet<GameObject>();
    }

    teamCaptains = new GameObject[2][];
    teamCaptains[0] = t1Captains;
    teamCaptains[1] = t2Captains;

    teamCrews = new HashSet<GameObject>[2][];
    teamCrews[0] = t1Crews;
    teamCrews[1] = t2Crews;
    
    // Shows the first shipsPerTeam seat containers on each team and hides the rest; t2containers
    // is indexed by t1containers' length, so both must be at least that long.
    for (int i = 0; i < t1containers.Length; i++)
    {
      if (i >= shipsPerTeam)
      {
        t1containers[i].SetActive(false);
        t2containers[i].SetActive(false);
      }
      else
      {
        t1containers[i].SetActive(true);
        t2containers[i].SetActive(true);
      }
    }

    // One block of shipsPerTeam entries per team: team 0 at 0 to shipsPerTeam - 1, team 1 right
    // after it.
    captainShips = new saveData2[teamCaptains[0].Length * 2];

    isCrewLocked = new bool[2][];
    isCrewLocked[0] = new bool[4];
    isCrewLocked[1] = new bool[4];
  }

  /// <summary>
  /// Settings are loaded only when the settings file exists; otherwise serverInfo keeps its
  /// inspector values. DontDestroyOnLoad keeps this lobby state alive across scene loads.
  /// </summary>
  private void Start()
  {
    DontDestroyOnLoad(gameObject);

    string filePath = Application.persistentDataPath + "/ServerSettings.txt";
    if (File.Exists(filePath))
    {
      string dataAsJson = File.ReadAllText(Application.persistentDataPath + "/ServerSettings.txt");
      serverInfo = JsonUtility.FromJson<ServerInfo>(dataAsJson);

      // gameMode is stored one higher than the dropdown index, so a stored 3 selects dropdown
      // entry 2.
      DMManager.mainMenu.gameModeSelector.value = serverInfo.gameMode -1;
      DMManager.mainMenu.gameModeSelector.RefreshShownValue();
      DMManager.mainMenu.mapSelector.value = serverInfo.map;
      DMManager.mainMenu.mapSelector.RefreshShownValue();

      if (isServer)
      {
        // ServerSetGameMode resets the map to 0, so the stored map is saved first and reapplied
        // after it.
        int storedMap = serverInfo.map;
        ServerSetGameMode(serverInfo.gameMode - 1);
        ServerSetMap(storedMap);
      }
      
    }
  }

  /// <summary>
  /// Server path for a mode change from dropdown index gm: stores gm + 1, saves it, refills the map
  /// list, tells clients, resets the map to 0 and then empties every seat.
  /// </summary>
  public void ServerSetGameMode(int gm)
  {
    if (isServer)
    {
      serverInfo.gameMode = gm + 1;
      UpdateServerInfo();
      
      DMManager.mainMenu.mapSelector.value = 0;
      DMManager.mainMenu.mapSelector.ClearOptions();
      DMManager.mainMenu.mapSelector.AddOptions(gameModeMaps[gm]);

      DMManager.mainMenu.gameModeSelector.RefreshShownValue();

      RpcSetGameMode(serverInfo.gameMode);
          
      ServerSetMap(0);

      // AI seats are emptied through emptyAISlot and player seats through abandonPost, which on
      // the server also removes that captain's crew.
      for (int i = 0; i < 2; i++)
      {
        for (int j = 0; j < teamCaptains[i].Length; j++)
        {
          if (teamCaptains[i][j] != null && teamCaptains[i][j].tag == "ai") emptyAISlot(i, j);
          else if (teamCaptains[i][j] != null)
          {
            abandonPost(teamCaptains[i][j]);
          }
        }
      }
    }
  }

  /// <summary>
  /// Client mirror of a mode change; gm is the stored value, so gm 1 selects dropdown entry 0 and
  /// map list 0. Seats are not touched here; the server's abandonPost calls reach clients through
  /// RpcAbandonPost.
  /// </summary>
  public void SetGameMode(int gm)
  {
    serverInfo.gameMode = gm;
      
    DMManager.mainMenu.gameModeSelector.value = gm-1;
    DMManager.mainMenu.mapSelector.ClearOptions();
    DMManager.mainMenu.mapSelector.AddOptions(gameModeMaps[gm-1]);

    DMManager.mainMenu.gameModeSelector.RefreshShownValue();
  }

  public void ServerSetMap(int m)
  {
    if (isServer)
    {
      serverInfo.map = m;
      UpdateServerInfo();

      RpcSetMap(serverInfo.map);
    }
  }

  public void SetMap(int m)
  {
    serverInfo.map = m;
    
    DMManager.mainMenu.mapSelector.value = m;
    DMManager.mainMenu.mapSelector.RefreshShownValue();
  }

  [ClientRpc]
  public void RpcSetGameMode(int gm)
  {
    SetGameMode(gm);
  }

  [ClientRpc]
  public void RpcSetMap(int m)
  {
    SetMap(m);
  }
  /// <summary>
  /// Writes serverInfo as indented JSON only when the settings file already exists, so a server
  /// without that file never gets one from here; File.Create empties the file before the text is
  /// written.
  /// </summary>
  public void UpdateServerInfo()
  {
    string filePath = Application.persistentDataPath + "/ServerSettings.txt";

    if (File.Exists(filePath))
    {
      string output = JsonUtility.ToJson( serverInfo, true );
      FileStream fs = File.Create(Application.persistentDataPath + "/ServerSettings.txt");
      fs.Close();

      File.WriteAllText( Application.persistentDataPath + "/ServerSettings.txt", output);
    }
  }

  /// <summary>
  /// Takes the count as text, so a non-numeric string makes Int32.Parse throw before anything
  /// changes. Values are clamped to 0 through 4, the number of lock entries and UI seats per team,
  /// and the result is also kept in PlayerPrefs.
  /// </summary>
  public void SetShipsPerTeam(string ct)
  {
    shipsPerTeam = Mathf.Clamp(Int32.Parse(ct), 0, 4);

    DMManager.mainMenu.shipsPerTeamSlider.text = shipsPerTeam.ToString();
    
    PlayerPrefs.SetInt("shipsPerTeam", shipsPerTeam);
    // Every seat is emptied first, as a new mode does (abandonPost also removes the crews), then
    // the slot arrays are rebuilt.
    for (int i = 0; i < 2; i++) for (int j = 0; j < teamCaptains[i].Length; j++)
      if (teamCaptains[i][j] != null && teamCaptains[i][j].tag == "ai") emptyAISlot(i, j);
      else if (teamCaptains[i][j] != null) abandonPost(teamCaptains[i][j]);
    InitDMTM();
  }
  
  /// <summary>
  /// Compared with each joining client's version in DispenseLobbyState; a mismatch disconnects that
  /// client.
  /// </summary>
  public string version;

  /// <summary>
  /// On enable a client asks the server for the current lobby by sending message 103 with its
  /// version; the replies arrive through OnReceiveLobbySize and OnReceiveLobbyState.
  /// </summary>
  private void OnEnable()
  {
    if (NetworkManager.singleton != null)
    {
      if (NetworkManager.singleton.client != null)
      {
        requestLobbyState newMsg = new requestLobbyState();
        newMsg.version = version;
        NetworkManager.singleton.client.Send(103, newMsg);
      }
    }
    
  }

  #region team/crew registrations

  /// <summary>
  /// Replaces every crew set with an empty one and relabels every seat as empty, but leaves
  /// teamCaptains, captainShips and team mass as they are. UI seats are indexed 4 * team + seat
  /// because the menu holds four seats per team whatever shipsPerTeam is.
  /// </summary>
  public void wipeSlots()
  {
    for (int i = 0; i < t1Crews.Length; i++)
    {
      t1Crews[i] = new HashSet<GameObject>();
    }

    for (int i = 0; i < t2Crews.Length; i++)
    {
      t2Crews[i] = new HashSet<GameObject>();
    }

    for (int i = 0; i < 2; i++)
    {
      for (int j = 0; j < teamCaptains[0].Length; j++)
      {
        DMManager.mainMenu.GetComponent<DMManager>().captainSlots[4 * i + j].transform.GetChild(2).gameObject.GetComponent<Text>().text = "No Captain";
        configureCrewSlot(null, i, j);
      }
    }
  }

  //receiving moving command
  //only called by server or rpc call
  public void ChangeAIShip(int team, int captain, int ship)
  {
    // Acts only when the seat holds an AI; the server relays the change first, then each peer sets
    // the ship index and re-registers the AI's ship so team mass follows the new ship.
    if (teamCaptains[team][captain].tag == "ai")
    {
      if (isServer)
      {
        RpcChangeAIShip(team,captain,ship);
      }
      teamCaptains[team][captain].GetComponent<AILobbyPlayer>().ship = ship;
      RegisterShip(captain + team * shipsPerTeam, 
        teamCaptains[team][captain].GetComponent<AILobbyPlayer>().GetShipSave(),
        team);
    }
  }
  
  //only works server->client
  [ClientRpc]
  public void RpcChangeAIShip(int team, int captain, int ship)
  {
    if (isServer) return; // the server already did it
    ChangeAIShip(team, captain, ship);
  }

  /// <summary>
  /// Clamps the countdown so no more than 270 seconds count as passed: every ship registration
  /// leaves at least 30 seconds, so lobbyTimer 290 becomes 270 and the display reads 0:30.
  /// </summary>
  void IncreaseTimer()
  {
    if (lobbyTimer > 270)
    {
      lobbyTimer = 270;
    }
  }
  /// <summary>
  /// True when both the team and the seat index exist in teamCaptains; guards the methods that
  /// index seats from numbers they are given.
  /// </summary>
  bool IsCaptainSlot(int team, int captainNum)
  {
    return team >= 0 && team < teamCaptains.Length &&
           captainNum >= 0 && captainNum < teamCaptains[team].Length;
  }

  /// <summary>
  /// Checks that every part ID indexes buildPrefabs.bpf.prefabs, so the mass sums that follow
  /// cannot go out of range. An empty objID passes.
  /// </summary>
  bool HasKnownParts(saveData2 ship)
  {
    foreach (int i in ship.objID)
    {
      if (i < 0 || i >= buildPrefabs.bpf.prefabs.Length)
      {
        return false;
      }
    }

    return true;
  }

  //only local or server
  public bool SmartRegisterCaptain(int team, GameObject sender, saveData2 ship = null)
  {
    if (team < 0 || team >= teamCaptains.Length)
    {
      return false;
    }
    //DM fixer
    if (serverInfo.gameMode == 3 & team == 1)
    {
      return false;
    }
    if (ship != null && ship.objID != null)
    {
      if (!HasKnownParts(ship))
      {
        return false;
      }

      float mTest = 0;
      foreach (int i in ship.objID)
      {
        mTest += buildPrefabs.bpf.prefabs[i].GetComponent<cubeProps>().mass;
      }

      if (mTest <= 0 | mTest > 30000 || ship.objID.Length > 1000)
      {//if more blocks than max allowed or more than max players
        return false;
      }
    
      // avail is -1 for no seat, 0 for an empty seat at place, 1 for an AI seat at aiPlace. The
      // loop stops at the first empty seat, so an empty seat beats any AI seat; with none empty,
      // the last AI seat seen is taken over.
      int avail = -1;
      int place = 0;
      int aiPlace = 0;
      for (place = 0; place < teamCaptains[team].Length; place++)
      {
        if (teamCaptains[team][place] == null)
        {
          avail = 0;
          break;
        }

        if (teamCaptains[team][place] != null && teamCaptains[team][place].tag == "ai")
        {
          avail = 1;
          aiPlace = place;
        }
      }

      if (avail == 0)
      {
        // abandonPost runs before the new seat is written because it reads the sender's old
        // position from lobbyPlayerManager and clears that seat, its ship mass and, for a captain,
        // its crew.
        abandonPost(sender);

        teamCaptains[team][place] = sender;
        
        sender.GetComponent<lobbyPlayerManager>().setPosition(place, -1, team);
        configureCaptainSlot(sender, team, place);
        // The server registers the ship and sends the stored ship to clients; other peers only
        // register locally.
        if (isServer)
        {
          RegisterShip(place + shipsPerTeam * team, ship, team);
          RpcPropogateCaptainPosition(sender, team, place, false, captainShips[place + shipsPerTeam * team]);
        }
        else
        {
          RegisterShip(place + teamCaptains[0].Length * team, ship, team);
        }

        return true;
      }
      else if (avail == 1)
      {
        // The AI object is destroyed and the seat emptied on clients before the player is put into
        // it.
        Destroy(teamCaptains[team][aiPlace]);
        configureAICaptainSlot(false, team, aiPlace);
        RpcEmptyByID(team, aiPlace);
          
        abandonPost(sender);

        teamCaptains[team][aiPlace] = sender;
        
        sender.GetComponent<lobbyPlayerManager>().setPosition(aiPlace, -1, team);
        configureCaptainSlot(sender, team, aiPlace);
        if (isServer)
        {
        RegisterShip(aiPlace + shipsPerTeam * team, ship, team);
        RpcPropogateCaptainPosition(sender, team, aiPlace, false, DMTeamManager.DMTM.captainShips[aiPlace + DMTeamManager.DMTM.shipsPerTeam * team]);
        }
        else
        {
          RegisterShip(aiPlace + shipsPerTeam * team, ship, team);
        }
        
        return true;
      }
      else
      {
        print("position filled");
        return false;
      }
    }
    else
    {
      return false;
    }
  }

  //Generic register captain, uses playerprefs
  public void registerPlayerAsCaptain(int positionID)
  {
    if (!NetworkServer.active)
    {
      lobbyPlayerManager.localLobbyPlayer.GetComponent<lobbyPlayerManager>().CmdSendCaptainRequest(
         lobbyPlayerManager.localLobbyPlayer,
         positionID / 100, (positionID - positionID / 100 * 100) / 10);
      
       
    }
    else
    {
      registerAICaptain(IDToTeam(positionID), IDToCaptain(positionID), IDToCaptain(positionID));
    }
  }
  
  //register captain based on what is available, only called by client
  public void SmartRegisterPlayerAsCaptain(int t)
  {
    if (!NetworkServer.active)
    {
      if (JoinTimer < 0)
      {
        if (!(t == lobbyPlayerManager.localLobbyPM.playerTeamNum && lobbyPlayerManager.localLobbyPM.playerCrewNum == -1))
        {
          JoinTimer = 1;
          lobbyPlayerManager.localLobbyPlayer.GetComponent<lobbyPlayerManager>()
            .CmdSendSmartCaptainRequest(t);
          lobbyPlayerManager.localLobbyPlayer.GetComponent<lobbyPlayerManager>().CmdSendLockRequest(lockToggle.isOn);
        }
        else
        {
          ChatManager.chatManager.AddMessage("You already captain for this team", null, Color.red, FontStyle.Italic, false);
        }
      }
      else
      {
        ChatManager.chatManager.AddMessage("You cannot change positions so rapidly", null, Color.red, FontStyle.Italic, false);
      }
    }
    else
    {
      
      SmartRegisterAICaptain(t);
    }
  }

  /// <summary>
  /// Only a captain, with a seat and crew number -1, can change the privacy of their crew.
  /// </summary>
  public void PlayerLockSlot()
  {
    if (lobbyPlayerManager.localLobbyPM.playerCaptainNum > -1 & lobbyPlayerManager.localLobbyPM.playerCrewNum == -1)
    {
      if (JoinTimer < 0)
      {
        JoinTimer = 1;
        lobbyPlayerManager.localLobbyPM.CmdSendLockRequest(lockToggle.isOn);
      }
      else
      {
        // When throttled, the toggle is flipped back with its first persistent listener switched
        // off, so restoring the display does not call this method and send another request.
        lockToggle.onValueChanged.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.Off);
        lockToggle.isOn = !lockToggle.isOn;
        lockToggle.onValueChanged.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.RuntimeOnly);
        ChatManager.chatManager.AddMessage("You cannot change crew privacy so rapidly", null, Color.red, FontStyle.Italic, false);
      }
    }
  }

  /// <summary>
  /// Server side of a lock request: the lock is applied and sent to clients only when sender is the
  /// player stored in its own team and seat; otherwise false is returned.
  /// </summary>
  public bool LockSlot(GameObject sender, bool s)
  {
    
    int t = sender.GetComponent<lobbyPlayerManager>().playerTeamNum;
    int cap = sender.GetComponent<lobbyPlayerManager>().playerCaptainNum;
    
    if (t > -1 & cap > -1)
    {
      if (teamCaptains[t][cap] == sender)
      {
        isCrewLocked[t][cap] = s;
        RpcLockSlot(t, cap, s);
        return true;
      }
    }

    return false;
  }

  [ClientRpc]
  void RpcLockSlot(int team, int cap, bool s)
  {
    isCrewLocked[team][cap] = s;
  }

  /// <summary>
  /// Hundreds digit and above of a position ID; 112 gives 1.
  /// </summary>
  public static int IDToTeam(int positionID)
  {
    return positionID / 100;
  }

  /// <summary>
  /// Tens digit of a position ID; 112 gives 112 - 100 = 12, then 1. The ones digit is ignored.
  /// </summary>
  public static int IDToCaptain(int positionID)
  {
    return (positionID - positionID / 100 * 100) / 10;
  }
  
  /// <summary>
  /// Client request to crew a seat, throttled by JoinTimer; a private crew is refused from the
  /// client's own copy of isCrewLocked before anything is sent. A server cannot crew.
  /// </summary>
  public void registerPlayerAsCrew(int positionID)
  {
    int team = IDToTeam(positionID);
    int captain = IDToCaptain(positionID);
    if (!NetworkServer.active)
    {
      if (JoinTimer < 0)
      {
        // The throttle starts even when the crew is private and nothing gets sent.
        JoinTimer = 1;

        if (!isCrewLocked[team][captain]) lobbyPlayerManager.localLobbyPlayer.GetComponent<lobbyPlayerManager>().CmdSendCrewRequest(team, captain);
        else ChatManager.chatManager.AddMessage("This crew is private", null, Color.red, FontStyle.Italic, false);
      }
      else
      {
        ChatManager.chatManager.AddMessage("You cannot change positions so rapidly", null, Color.red, FontStyle.Italic, false);
      }
    }
    else
    {
      ChatManager.chatManager.AddMessage("A server cannot join games", null, Color.red, FontStyle.Italic, false);
    }
  }

  /// <summary>
  /// only called by client
  /// </summary>
  public void AcceptCrewInvite(GameObject inviter)
  {
    if (inviter != null)
    {
      int team = inviter.GetComponent<lobbyPlayerManager>().playerTeamNum;
      int cap = inviter.GetComponent<lobbyPlayerManager>().playerCaptainNum;
      

      if (!NetworkServer.active)
      {
        if (JoinTimer < 0)
        {
          JoinTimer = 1;
          lobbyPlayerManager.localLobbyPlayer.GetComponent<lobbyPlayerManager>().CmdSendCrewRequest(team, cap);
        }
        else
        {
          ChatManager.chatManager.AddMessage("You cannot change positions so rapidly", null, Color.red, FontStyle.Italic, false);
        }
      }
      else
      {
        ChatManager.chatManager.AddMessage("A server cannot join games", null, Color.red, FontStyle.Italic, false);
      }
        
    }
  }
  
  /// <summary>
  /// Replaces the ship at flat index pos and moves team mass from the old ship's parts to the new
  /// one's: an old ship of 4000 replaced by one of 6000 on team 0 raises tMass[0] by 2000. A ship
  /// with no objID is stored as null. Each call also clamps the countdown through IncreaseTimer and
  /// redraws the mass bar.
  /// </summary>
  void RegisterShip(int pos, saveData2 ship, int team)
  {
    IncreaseTimer();
    //remove previous ship mass from team mass
    if (captainShips[pos] != null && captainShips[pos].objID != null)
    {
      foreach (int i in captainShips[pos].objID)
      {
        tMass[team] -= buildPrefabs.bpf.prefabs[i].GetComponent<cubeProps>().mass;
      }
    }

    //apply current ship mass to team mass
    if (ship != null && ship.objID != null)
    {
      foreach (int i in ship.objID)
      {
        tMass[team] += buildPrefabs.bpf.prefabs[i].GetComponent<cubeProps>().mass;
      }

      captainShips[pos] = ship;

    }
    else
    {
      captainShips[pos] = null;
    }
    
    UpdateMassBalance();
  }

  void UpdateMassBalance()
  {
    // The bar width is team 0's share of total mass over 128.3 units. For example 6000 against
    // 4000 gives 0.6 * 128.3 = 76.98; with no mass on either team it is half.
    massBalance.sizeDelta = new Vector2((tMass[0] + tMass[1] > 0 ? tMass[0] / (tMass[0] + tMass[1]) : 0.5f) * 128.3f, massBalance.sizeDelta.y);
    
    // Totals above 1000 show in thousands with no decimals and at least 1, so 6400 shows 6K; 1000
    // or less shows 0K.
    if (tMass[0] > 1000)
    {
      t1MassText.text = Mathf.Clamp(tMass[0] / 1000, 1, Mathf.Infinity).ToString("####") + "K";
    }
    else t1MassText.text = "0K";

    if (tMass[1] > 1000)
    {
      t2MassText.text = Mathf.Clamp(tMass[1] / 1000, 1, Mathf.Infinity).ToString("####") + "K";
    }
    else t2MassText.text = "0K";
  }

  //only called by server or rpc
  public bool registerCaptain(GameObject sender, int team, int captainNum, saveData2 ship = null)
  {
    if (!IsCaptainSlot(team, captainNum))
    {
      return false;
    }

    if (ship != null && ship.objID != null)
    {
      if (!HasKnownParts(ship))
      {
        return false;
      }

      float mTest = 0;
      foreach (int i in ship.objID)
      {
        mTest += buildPrefabs.bpf.prefabs[i].GetComponent<cubeProps>().mass;
      }

      if (mTest <= 0 | mTest > 30000 || ship.objID.Length > 1000)
      {//if more blocks than max allowed or more than max players
        return false;
      }
      
      if (teamCaptains[team][captainNum] == null)
      {
        abandonPost(sender);

        teamCaptains[team][captainNum] = sender;
        
        sender.GetComponent<lobbyPlayerManager>().setPosition(captainNum, -1, team);
        configureCaptainSlot(sender, team, captainNum);
        if (isServer)
        {
          RegisterShip(captainNum + shipsPerTeam * team, ship, team);
          RpcPropogateCaptainPosition(sender, team, captainNum, false, captainShips[captainNum + shipsPerTeam * team]);
        }
        else
        {
          RegisterShip(captainNum + teamCaptains[0].Length * team, ship, team);
        }

        return true;
      }
      else if (teamCaptains[team][captainNum] != null && teamCaptains[team][captainNum].tag == "ai")
      {
        Destroy(teamCaptains[team][captainNum]);
        configureAICaptainSlot(false, team, captainNum);
        RpcEmptyByID(team, captainNum);
        
        abandonPost(sender);

        teamCaptains[team][captainNum] = sender;
        
        sender.GetComponent<lobbyPlayerManager>().setPosition(captainNum, -1, team);
        configureCaptainSlot(sender, team, captainNum);
        if (isServer)
        {
          RegisterShip(captainNum + shipsPerTeam * team, ship, team);
          RpcPropogateCaptainPosition(sender, team, captainNum, false, DMTM.captainShips[captainNum + DMTM.shipsPerTeam * team]);
        }
        else
        {
          RegisterShip(captainNum + shipsPerTeam * team, ship, team);
        }
        
        return true;
      }
      else
      {
        print("position filled");
        return false;
      }
    }

    return false;
  }

  
  [ClientRpc]
  public void RpcAbandonPost(GameObject traitor)
  {
    if (isServer) return; // the server already did it
    abandonPost(traitor);
  }
  
  
  /// <summary>
  /// Runs on every peer, the server included: destroys the seat's AI object if it holds one,
  /// relabels the seat and clears its ship and mass. The seat must not be null when this is called,
  /// since its tag is read.
  /// </summary>
  [ClientRpc]
  public void RpcEmptyByID(int team, int captainNum)
  {
    if (teamCaptains[team][captainNum].tag == "ai")
    {
      Destroy(teamCaptains[team][captainNum]);
    }
    DMManager.mainMenu.GetComponent<DMManager>().captainSlots[4 * team + captainNum].transform.GetChild(2).gameObject.GetComponent<Text>().text = "No Captain";
    RegisterShip(team * shipsPerTeam + captainNum, null, team);
    RedrawPlayerList();
  }

  /// <summary>
  /// Asks the server to make the local player a spectator, throttled like the other position
  /// changes.
  /// </summary>
  public void Spectate()
  {
    if (NetworkClient.active)
    {
      if (DMTM.JoinTimer < 0)
      {
        DMTM.JoinTimer = 1;
        lobbyPlayerManager.localLobbyPM.CmdSpectate();
      }
      else
      {
        ChatManager.chatManager.AddMessage("You cannot change positions so rapidly", null, Color.red, FontStyle.Italic, false);
      }
    }
  }

  /// <summary>
  /// The popup id packs the team in the tens and the seat in the ones, so 13 is team 1, seat 3;
  /// clients ask the server to remove that AI, while the server removes it directly.
  /// </summary>
  public void emptyAISlot(PopupMenu p)
  {

    int t = p.id / 10;
    int c = p.id % 10;

    if (!isServer)
    {
      lobbyPlayerManager.localLobbyPM.CmdRequestRemoveAI(t, c);
    }
    else
    {
      emptyAISlot(t, c);

    }
  }
  //only called by server
  public void emptyAISlot(int team, int captainNum)
  {
    if (!IsCaptainSlot(team, captainNum))
    {
      return;
    }
    if (teamCaptains[team][captainNum] != null && teamCaptains[team][captainNum].tag == "ai")
    {
      unready();
      Destroy(teamCaptains[team][captainNum]);
      RegisterShip(captainNum + team * shipsPerTeam, new saveData2(), team);
      configureAICaptainSlot(false, team, captainNum);
      RpcEmptyByID(team, captainNum);
    }
  }

  //only called by server or rpc
  public bool registerAICaptain(int team, int captainNum, int ship)
  {
    if (!IsCaptainSlot(team, captainNum))
    {
      return false;
    }
    if (teamCaptains[team][captainNum] == null)
    {//if place is null

      //only allow 4 AIs
      if (GameObject.FindGameObjectsWithTag("ai").Length >= MaxAI) return false;

      unready();
      
      //this prefab is found here as a gameobject in the lobbymanager to avoid
      //shader errors
      GameObject AIShip = Instantiate(AIPlayer);
      
      // Spawned on the server; the seat itself reaches clients through
      // RpcPropogateCaptainPosition.
      NetworkServer.Spawn(AIShip);

      teamCaptains[team][captainNum] = AIShip;

      AIShip.GetComponent<AILobbyPlayer>().captainNum = captainNum;
      AIShip.GetComponent<AILobbyPlayer>().teamNum = team;
      AIShip.GetComponent<AILobbyPlayer>().ship = ship;
      RegisterShip(captainNum + team * shipsPerTeam, AIShip.GetComponent<AILobbyPlayer>().GetShipSave(), team);

      
      //fill GUI with "AI" text
      configureAICaptainSlot(AIShip, team, captainNum);
      
      if (isServer)
      {
        //send rpc to fill position on lobbyPlayerManagers
        RpcPropogateCaptainPosition(null, team, captainNum, true, new saveData2());
      }
    }
    else if (teamCaptains[team][captainNum].tag == "ai")
    {//if position is ai, remove ai
      unready();
      Destroy(teamCaptains[team][captainNum]);
      RegisterShip(captainNum + team * shipsPerTeam, new saveData2(), team);
      configureAICaptainSlot(false, team, captainNum);
      RpcEmptyByID(team, captainNum);
    }
    else//position is filled
    {
      
      print("position filled");
    }

    return true;
  }
  
  //only called by server or local pref
  public bool SmartRegisterAICaptain(int team)
  {
    if (team < 0 || team >= teamCaptains.Length)
    {
      return false;
    }
    int avail = -1;
    int place;
    for (place = 0; place < teamCaptains[team].Length; place++)
    {
      if (teamCaptains[team][place] == null)
      {
        avail = 0;
        break;
      }
    }

    if (avail == 0)
    {
      //only allow 4 AIs
      if (GameObject.FindGameObjectsWithTag("ai").Length >= MaxAI) return false;


      //this prefab is found here as a gameobject in the lobbymanager to avoid
      //shader errors
      GameObject AIShip = Instantiate(AIPlayer);
      teamCaptains[team][place] = AIShip;

      AIShip.GetComponent<AILobbyPlayer>().captainNum = place;
      AIShip.GetComponent<AILobbyPlayer>().teamNum = team;
      AIShip.GetComponent<AILobbyPlayer>().ship = place;
      RegisterShip(place + team * shipsPerTeam, AIShip.GetComponent<AILobbyPlayer>().GetShipSave(), team);

      //fill GUI with "AI" text
      configureAICaptainSlot(AIShip, team, place);

      if (isServer)
      {
        //send rpc to fill position on lobbyPlayerManagers
        RpcPropogateCaptainPosition(null, team, place, true, new saveData2());
      }
      
    }
    else
    {
      print("position filled");
    }
    
    return true;
  }

  
  /// <summary>
  /// Client mirror of a captain being seated. For a player it repeats the server's steps and
  /// rebuilds the background ship when the seated captain number equals the local player's. For an
  /// AI it instantiates a local AI object for the seat.
  /// </summary>
  [ClientRpc]
  void RpcPropogateCaptainPosition(GameObject sender, int team, int captainNum, bool AI, saveData2 ship)
  {
    if (isServer) return; // the server already did it
    if (!AI)
    {
      unready();
      lobbyPlayerManager lpm = sender.GetComponent<lobbyPlayerManager>();
      
      abandonPost(sender);

      teamCaptains[team][captainNum] = sender;

      
      lpm.setPosition(captainNum, -1, team);
      configureCaptainSlot(sender, team, captainNum);

      RegisterShip(captainNum + shipsPerTeam * team, ship, team);
      captainShips[team * teamCaptains[0].Length + captainNum] = ship;

      if (lpm.playerCaptainNum == lobbyPlayerManager.localLobbyPlayer.GetComponent<lobbyPlayerManager>().playerCaptainNum)
      {
        brManager.GetComponent<BackgroundManager>().BuildCaptainsShip();
      }
    }
    else
    {
      unready();
      //this prefab is found here as a gameobject in the lobbymanager to avoid
      //shader errors
      GameObject AIShip = Instantiate(AIPlayer);


      teamCaptains[team][captainNum] = AIShip;

      AIShip.GetComponent<AILobbyPlayer>().captainNum = captainNum;
      AIShip.GetComponent<AILobbyPlayer>().teamNum = team;
      AIShip.GetComponent<AILobbyPlayer>().ship = captainNum;
      
      captainShips[captainNum + team * teamCaptains[0].Length] = ship;
      configureCaptainSlot(sender, team, captainNum);
      configureAICaptainSlot(true, team, captainNum);

      // The AI's ship is read from the prefab's aiShips list at the seat index, the same index
      // SmartRegisterAICaptain gives as the ship.
      RegisterShip(captainNum + team * shipsPerTeam, 
        AirshipGenerator.TextToSave(AIPlayer.GetComponent<AILobbyPlayer>().gmdPrefab.aiShips[captainNum].bytes), team);
    }
  }


  #endregion team/crew registrations
  
  /// <summary>
  /// Set by RedrawPlayerList and cleared in LateUpdate, so any number of seat changes in one frame
  /// cause a single redraw.
  /// </summary>
  private bool doRedraw;

  private void LateUpdate()
  {
    if (doRedraw)
    {
      doRedraw = false;
      DoRedrawPlayerList();
    }
  }

  /// <summary>
  /// Removes a player from whatever seat lobbyPlayerManager says they hold. A captain's seat is
  /// cleared only while teamCaptains still points at them: ship mass is subtracted, the lock
  /// cleared, the ship reset and the seat emptied, and on the server the rest of the crew is
  /// removed and the position reset. A crew member is taken out of the crew set. A null player is
  /// ignored.
  /// </summary>
  public void abandonPost(GameObject traitor)
  {
    if (traitor == null)
    {
      return;
    }
    
    lobbyPlayerManager lpm = traitor.GetComponent<lobbyPlayerManager>();
    if (NetworkServer.active)
    {
      // Sent on the server whether or not the player holds a seat; clients then run the same
      // checks against their own copy.
      RpcAbandonPost(traitor);
    }
    
    if (lpm.playerTeamNum > -1 && lpm.playerCaptainNum > -1)
    {
      //if player is captain
      if (lpm.playerCrewNum < 0 && teamCaptains[lpm.playerTeamNum][lpm.playerCaptainNum] == traitor)
      {
        unready();
        int oldTeam = lpm.playerTeamNum;
        int oldCap = lpm.playerCaptainNum;
        
        if (captainShips[lpm.playerTeamNum * teamCaptains[0].Length + lpm.playerCaptainNum] != null && captainShips[lpm.playerTeamNum * teamCaptains[0].Length + lpm.playerCaptainNum].objID != null)
        {//If a ship is still registered in a slot formerly occupied by a player
          foreach (int m in captainShips[lpm.playerTeamNum * teamCaptains[0].Length + lpm.playerCaptainNum].objID)
          {
            // Called once per part, it only clamps the countdown to 270 seconds; the mass is what
            // this loop changes.
            IncreaseTimer();
            tMass[lpm.playerTeamNum] -= buildPrefabs.bpf.prefabs[m].GetComponent<cubeProps>().mass;
          }
        }
        
        UpdateMassBalance();

        isCrewLocked[lpm.playerTeamNum][lpm.playerCaptainNum] = false;
        captainShips[lpm.playerTeamNum * teamCaptains[0].Length + lpm.playerCaptainNum] = new saveData2();
        configureCaptainSlot(null, lpm.playerTeamNum, lpm.playerCaptainNum);
        
        //retainer quit
        teamCaptains[lpm.playerTeamNum][lpm.playerCaptainNum] = null;
        if (NetworkServer.active)
        {
          // Crew members are copied into a list first because abandonPost removes entries from
          // teamCrews, and a HashSet cannot change while it is being enumerated. Each removed
          // member reaches clients through its own RpcAbandonPost.
          List<GameObject> toPurge = new List<GameObject>();

          foreach (GameObject player in teamCrews[oldTeam][oldCap])
          {
            if (player != null & player != traitor)
            {
              toPurge.Add(player);
            }
          }
          
          foreach (GameObject i in toPurge)
          {
            DMTM.abandonPost(i);
          }
          // The position is reset last so the checks above still saw the old seat.
          lpm.setPosition(-1, -1, -1);
        }
      }
      //if player is crew
      else if (lpm.playerCrewNum > 0)
      {
        // registerCrew stores crew positions with crew number 1. The local client unreadies when
        // the leaving member's seat number equals its own, whatever the team.
        if (lobbyPlayerManager.localLobbyPM != null && lpm.playerCaptainNum == lobbyPlayerManager.localLobbyPM.playerCaptainNum) unready();
        teamCrews[lpm.playerTeamNum][lpm.playerCaptainNum].Remove(traitor);
        configureCrewSlot(null, lpm.playerTeamNum,
          lpm.playerCaptainNum);

        if (NetworkServer.active)
        {
          lpm.setPosition(-1, -1, -1);
        }
      }
    }
    
    RedrawPlayerList();
  }

  /// <summary>
  /// Writes the seat label at UI index 4 * team + seat: the player's alias, or "No Captain" when
  /// newCap is null.
  /// </summary>
  void configureCaptainSlot(GameObject newCap, int team, int captainNum)
  {
    //set text for slot
    if (newCap != null)
    {
      DMManager.mainMenu.GetComponent<DMManager>().captainSlots[4 * team + captainNum].transform.GetChild(2)
        .gameObject.GetComponent<Text>().text = newCap.GetComponent<lobbyPlayerManager>().alias;
    }
    else
    {
      
      DMManager.mainMenu.GetComponent<DMManager>().captainSlots[4 * team + captainNum].transform.GetChild(2)
        .gameObject.GetComponent<Text>().text = "No Captain";
    }

    //set ship manifest text
    RedrawPlayerList();
  }

  public void RedrawPlayerList()
  {
    doRedraw = true;
  }
  
  [SerializeField] private Color gold;

  [SerializeField] private Color[] teamCaptainColor;

  /// <summary>
  /// Reorders name plates by moving each to the last sibling in turn: team 0 seats in order, each
  /// captain followed by its crew, then team 1, then every "Player" object without a seat. Colours
  /// come from teamCaptainColor[team * 4 + seat], which needs eight entries. Ready flags are green
  /// when ready and red otherwise, AI captains always green, and the local player's flag is set
  /// gold last so it overrides.
  /// </summary>
  private void DoRedrawPlayerList()
  {

    for (int i = 0; i < 2; i++)
    {
      int j = 0;
      foreach (GameObject cap in teamCaptains[i])
      {
        if (cap != null)
        {
          if (cap.tag != "ai")
          {
            lobbyPlayerManager c = cap.GetComponent<lobbyPlayerManager>();
            
            c.pb.rt.SetAsLastSibling();
            
            c.pb.nameTagBackground.color = teamCaptainColor[i*4+j];

            c.pb.SetMode(0);
            
            if (c.GetComponent<NetworkLobbyPlayer>().readyToBegin)
            {
              c.pb.isYouFlag.color = Color.green;
            }
            else
            {
              c.pb.isYouFlag.color = Color.red;
            }
          }
          else
          {
            AILobbyPlayer c = cap.GetComponent<AILobbyPlayer>();
            
            c.pb.rt.SetAsLastSibling();
            
            c.pb.nameTagBackground.color = teamCaptainColor[i*4+j];
            c.pb.team = i;
            c.pb.captain = j;
            c.pb.SetMode(0);

            c.pb.isYouFlag.color = Color.green;
          }

          foreach (GameObject crewMember in teamCrews[i][j])
          {
            if (crewMember != null)
            {
              lobbyPlayerManager cm = crewMember.GetComponent<lobbyPlayerManager>();

              cm.pb.rt.SetAsLastSibling();

              cm.pb.nameTagBackground.color = teamCaptainColor[i*4+j];
              cm.pb.team = i;
              cm.pb.captain = j;
              cm.pb.SetMode(1);

              if (cm.GetComponent<NetworkLobbyPlayer>().readyToBegin)
              {
                cm.pb.isYouFlag.color = Color.green;
              }
              else
              {
                cm.pb.isYouFlag.color = Color.red;
              }
            }
          }
        }

        j++;
      }
    }


    foreach (GameObject crew in GameObject.FindGameObjectsWithTag("Player"))
    {
      lobbyPlayerManager c = crew.GetComponent<lobbyPlayerManager>();
      // A captain number below zero means no seat, so these plates go last, in white, with team
      // and captain -1.
      if (c.playerCaptainNum < 0)
      {
        c.pb.rt.SetAsLastSibling();
            
        c.pb.nameTagBackground.color = Color.white;
        c.pb.team = -1;
        c.pb.captain = -1;

        c.pb.SetMode(0);
        
        if (c.GetComponent<NetworkLobbyPlayer>().readyToBegin)
        {
          c.pb.isYouFlag.color = Color.green;
        }
        else
        {
          c.pb.isYouFlag.color = Color.red;
        }
      }
      

    }

    

    if (lobbyPlayerManager.localLobbyPM != null)
    {
      lobbyPlayerManager.localLobbyPM.pb.isYouFlag.color = gold;
    }
  }


  /// <summary>
  /// Only called by server
  /// AI players require a seperate configureSlot as they have a
  /// literal monobehavior and are not NetworkBehavior GameObjects
  /// </summary>
  public void configureAICaptainSlot(bool fill, int team, int captainNum)
  {
    // Some callers pass the AI GameObject itself, which Unity converts to true when it exists.
    if (fill)
    {//fill slot with AI
      DMManager.mainMenu.GetComponent<DMManager>().captainSlots[4 * team + captainNum].transform.GetChild(2)
        .gameObject.GetComponent<Text>().text = "AI Captain";
    }
    else
    {//empty slot
      DMManager.mainMenu.GetComponent<DMManager>().captainSlots[4 * team + captainNum].transform.GetChild(2)
        .gameObject.GetComponent<Text>().text = "No Captain";
    }

    
    //redraw interface  
    RedrawPlayerList();
  }


  /// <summary>
  /// Adds sender to a seat's crew while it has fewer than four members; on the server a player
  /// already in that crew is ignored. abandonPost runs first so the player leaves any earlier seat,
  /// then the position is set with crew number 1. The local player's background ship is rebuilt,
  /// and the server mirrors the change to clients.
  /// </summary>
  public void registerCrew(GameObject sender, int team, int captainNum)
  {
    if (!IsCaptainSlot(team, captainNum))
    {
      return;
    }

    if (isServer && teamCrews[team][captainNum].Contains(sender))
    {
      return;
    }

    if (teamCrews[team][captainNum].Count() < 4)
    {//if crews were < 4
      abandonPost(sender);

      //register this crew member
      teamCrews[team][captainNum].Add(sender);

      //set this crew member's position
      sender.GetComponent<lobbyPlayerManager>().setPosition(captainNum, 1, team);

      configureCrewSlot(sender, team, captainNum);
      
      if (sender == lobbyPlayerManager.localLobbyPlayer)
      {
        brManager.GetComponent<BackgroundManager>().BuildCaptainsShip();
      }

      if (isServer)
      {
        RpcPropogateCrewPosition(sender, team, captainNum);
      }
      
    }
  }
  
  /// <summary>
  /// Both branches write the same count, such as "3 / 4", taken from the crew set after the change.
  /// </summary>
  void configureCrewSlot(GameObject newCrew, int team, int captainNum)
  {
    if (newCrew != null)
    {//if there IS a crew, do these
      DMManager.mainMenu.GetComponent<DMManager>().crewSlots[4 * team + captainNum].transform.GetChild(3)
        .gameObject.GetComponent<Text>().text =
        teamCrews[team][captainNum].Count + " / 4";
    }
    else
    {
      DMManager.mainMenu.GetComponent<DMManager>().crewSlots[4 * team + captainNum].transform.GetChild(3)
        .gameObject.GetComponent<Text>().text =
        teamCrews[team][captainNum].Count + " / 4";
    }
    
    RedrawPlayerList();
  }
  //only RPC now
  [ClientRpc]
  void RpcPropogateCrewPosition(GameObject sender, int team, int captainNum)
  {
    if (isServer) return; // the server already did it
    //register this crew member
    teamCrews[team][captainNum].Add(sender);
    
    //strip this guy of his current designation
    abandonPost(sender);

    //set this crew member's position
    sender.GetComponent<lobbyPlayerManager>().setPosition(captainNum, 1, team);

    configureCrewSlot(sender, team, captainNum);
    
    if (sender == lobbyPlayerManager.localLobbyPlayer)
    {
      brManager.BuildCaptainsShip();
    }
  }

  
  /// <summary>
  /// Message 103 from a client; its version must equal the server's.
  /// </summary>
  public class requestLobbyState : MessageBase
  {
    public string version;
  }

  /// <summary>
  /// Message 104, one per player or AI; player is null for an AI, which is described by isAI, team,
  /// seat and aiShip instead.
  /// </summary>
  public class returnLobbyState : MessageBase
  {
    public GameObject player;
    public int teamNum, captainNum, crewNum;
    public bool crewLocked;
    public bool isAI;
    public int aiShip;
    public saveData2 ship = new saveData2();
  }

  /// <summary>
  /// Message 108, carrying ships per team, mode and map.
  /// </summary>
  public class LobbySize : MessageBase
  {
    public int SPT, CPT;
    public int gm, map;
  }
  
  
  //Message headers----------
  //Server->Client
  public static void OnRequestLobbyState(NetworkMessage netMsg)
  {
    // Runs the reply as a coroutine on the singleton so the messages can be spaced out in time.
    DMTM.StartCoroutine(DMTM.DispenseLobbyState(netMsg));
  }
  
  /// <summary>
  /// Sends the joining client the lobby size first, then, 0.2 seconds later, one state message per
  /// other connection that has a player, 0.1 seconds apart, and finally one per AI captain. The
  /// first wait leaves the client time to rebuild its seats from the size message before any seat
  /// message arrives.
  /// </summary>
  IEnumerator DispenseLobbyState(NetworkMessage netMsg)
  {
    requestLobbyState newMsg = netMsg.ReadMessage<requestLobbyState>();
    if (newMsg.version != DMTM.version)
    {

      netMsg.conn.Disconnect();
      yield return false;
      yield break;
    }
    LobbySize lobSize = new LobbySize();
    lobSize.SPT = DMTM.GetComponent<DMTeamManager>().shipsPerTeam;
    lobSize.gm = serverInfo.gameMode;
    lobSize.map = serverInfo.map;
    
    NetworkServer.SendToClient(netMsg.conn.connectionId, 108, lobSize);
    yield return new WaitForSeconds(0.2f);
    var conns = NetworkServer.connections.ToArray();
    foreach (NetworkConnection conn in conns)
    {
      if (conn != null && conn != netMsg.conn)
      {
        if (conn.playerControllers.Count > 0 && netMsg.conn != null)
        {
          returnLobbyState playerLobState = new returnLobbyState();
          if (conn.playerControllers.Count > 0)
          {
            lobbyPlayerManager lpm = conn.playerControllers[0].gameObject.GetComponent<lobbyPlayerManager>();
            playerLobState.player = lpm.gameObject;
            playerLobState.teamNum = lpm.playerTeamNum;
            playerLobState.captainNum = lpm.playerCaptainNum;
            playerLobState.isAI = false;
            playerLobState.crewNum = lpm.playerCrewNum;
            // The lock state is read only for a captain: team and seat set, crew number -1.
            if (playerLobState.teamNum > -1 & playerLobState.captainNum > -1 & playerLobState.crewNum == -1)
            {
              playerLobState.crewLocked =
                DMTeamManager.DMTM.isCrewLocked[playerLobState.teamNum][playerLobState.captainNum];
            }
            playerLobState.ship = lpm.playerShip;
        
            NetworkServer.SendToClient(netMsg.conn.connectionId, 104, playerLobState);
          }
          yield return new WaitForSeconds(0.1f);
        }
      }
    }

    foreach (GameObject[] team in DMTM.GetComponent<DMTeamManager>().teamCaptains)
    {
      foreach (GameObject player in team)
      {
        if (player != null & netMsg.conn != null)
        {
          returnLobbyState playerLobState = new returnLobbyState();
          if (player.tag == "ai")
          {
            playerLobState.player = null;
            playerLobState.teamNum = player.GetComponent<AILobbyPlayer>().teamNum;
            playerLobState.captainNum = player.GetComponent<AILobbyPlayer>().captainNum;
            playerLobState.isAI = true;
            playerLobState.aiShip = player.GetComponent<AILobbyPlayer>().ship;
            NetworkServer.SendToClient(netMsg.conn.connectionId, 104, playerLobState);
            yield return new WaitForSeconds(0.1f);
          }
        }
      }
    }
    
  }

  /// <summary>
  /// Client handler for message 108. SetShipsPerTeam empties every seat and rebuilds the arrays, so
  /// it has to run before the seat messages.
  /// </summary>
  public static void OnReceiveLobbySize(NetworkMessage netMsg)
  {
    LobbySize lSize = netMsg.ReadMessage<LobbySize>();
    DMTM.GetComponent<DMTeamManager>().SetShipsPerTeam(lSize.SPT.ToString());
    DMTM.SetGameMode(lSize.gm);
    DMTM.SetMap(lSize.map);
  }
  
  /// <summary>
  /// Client handler for message 104: applies the ship to the player, then seats them as captain
  /// when the crew number is below zero or as crew otherwise; an AI entry places an AI with its
  /// ship index. A message with no player that is not an AI disconnects.
  /// </summary>
  public static void OnReceiveLobbyState(NetworkMessage netMsg)
  {
    returnLobbyState state = netMsg.ReadMessage<returnLobbyState>();
    
    //this is created in every instance where a player is required on the manifest
    //the same cannot be said for AIs who still require methods found in the DMTeamManager
    if (state.player != null)
    {
      state.player.GetComponent<lobbyPlayerManager>().playerShip = state.ship;
      state.player.GetComponent<lobbyPlayerManager>().SetShip(state.ship);
      if (state.crewNum < 0 && state.captainNum >= 0)
      {
        DMTM.GetComponent<DMTeamManager>().registerCaptain(state.player, state.teamNum, state.captainNum, state.ship);
        DMTM.GetComponent<DMTeamManager>().isCrewLocked[state.teamNum][state.captainNum] = state.crewLocked;
      }
      else if (state.crewNum >= 0)
      {
        DMTM.GetComponent<DMTeamManager>().registerCrew(state.player, state.teamNum, state.captainNum);
      }
    }
    else if (state.isAI)
    {
      DMTM.registerAICaptain(state.teamNum, state.captainNum, state.aiShip);
    }
    else
    {
      print("error loading list");
      
      DMManager.mainMenu.disconnect();
      
    }
  }

  /// <summary>
  /// Prefab instantiated for each AI captain, on the server and on clients.
  /// </summary>
  public GameObject AIPlayer;

  /// <summary>
  /// Checked against every object tagged "ai" in the scene before an AI is added.
  /// </summary>
  public int MaxAI = 4;

  #region ingame deathmatch functioning stuff
  /// <summary>
  /// Fallback start: 45 seconds after it begins it starts the match unless readyPlayer already did;
  /// skipAnyway lets startDMGame run only once from either path.
  /// </summary>
  public IEnumerator StartAnyway()
  {
    yield return new WaitForSeconds(45f);
    if (!skipAnyway)
    {
      skipAnyway = true;
      startDMGame();
    }
  }

  private int readiedPlayers = 0;
  public List<GameObject> readyGamePlayerList = new List<GameObject>();
  public List<GameObject> readyLobbyPlayerList = new List<GameObject>();
  public bool skipAnyway = false;

  //only server
  public void readyPlayer(GameObject gamePlayer, GameObject lobbyPlayer)
  {
    readiedPlayers++;
    readyGamePlayerList.Add(gamePlayer);

    
    gamePlayer.GetComponent<playerHP>().alias = lobbyPlayer.GetComponent<lobbyPlayerManager>().alias;
    
    readyLobbyPlayerList.Add(lobbyPlayer);
    if (readiedPlayers >= NetworkManager.singleton.numPlayers && !skipAnyway)
    {
      print("starting legit");
      skipAnyway = true;
      startDMGame();
    }
  }
  
  /// <summary>
  /// Sets the alias on every client's copy of the in-game player.
  /// </summary>
  [ClientRpc]
  public void RpcSyncInGameAlias(GameObject player, string alias)
  {
    player.GetComponent<playerHP>().SetAlias(alias);
  }
  
  /// <summary>
  /// Client-only toggle: readies the local player when not ready and more than 60 seconds of the
  /// lobby have passed, and unreadies in every other case; the button's colour and label follow.
  /// </summary>
  public void readyUp()
  {
    if (isServer)
    {
      return;
    }
    NetworkLobbyPlayer localLobby = lobbyPlayerManager.localLobbyPlayer.GetComponent<NetworkLobbyPlayer>();
    if (!localLobby.readyToBegin & lobbyTimer > 60f)
    {
      localLobby.SendReadyToBeginMessage();
      DMManager.mainMenu.GetComponent<DMManager>().readyUpButton.GetComponent<Button>().targetGraphic.color = readyColor;
      DMManager.mainMenu.GetComponent<DMManager>().readyUpButton.GetComponentInChildren<Text>().text = "Unready";
    }
    else
    {
      unready();
    }
    
  }

  /// <summary>
  /// On clients, sends not-ready for the local lobby player and resets the button; seat changes in
  /// this class call it, so players drop back to not ready whenever the lineup changes.
  /// </summary>
  public void unready()
  {
    if (isServer)
    {
      return;
    }
    if (NetworkClient.active && lobbyPlayerManager.localLobbyPlayer != null && lobbyPlayerManager.localLobbyPlayer.GetComponent<NetworkLobbyPlayer>() != null)
    {
      lobbyPlayerManager.localLobbyPlayer.GetComponent<NetworkLobbyPlayer>().SendNotReadyToBeginMessage();
      DMManager.mainMenu.GetComponent<DMManager>().readyUpButton.GetComponent<Button>().targetGraphic.color = unreadyColor;
      DMManager.mainMenu.GetComponent<DMManager>().readyUpButton.GetComponentInChildren<Text>().text = "Ready Up";
    }
  }

  public Color readyColor, unreadyColor;

  public GameObject workingShip;

  //only server
  public void startDMGame()
  {
    
    StartCoroutine(StaggerStart());
    StartCoroutine(AbortIfError());
  }

  IEnumerator AbortIfError()
  {
    yield return new WaitForSeconds(130);
    if (GMData.GMDataScript != null && GMData.GMDataScript.matchStarted)
    {
      //legit match started succesfully
    }
    else
    {
      print("error abortion");
      endDeathmatch(-2);
    }
  }
  /// <summary>
  /// For each ready player on a team, adds the game player to its team's living list, collects the
  /// game players whose lobby entries share its team and seat (itself included), and sends team,
  /// captain flag, moderator flag, crew and scoreboard position to clients, 0.05 seconds apart.
  /// Scoreboard positions count only players with a team. The ships are spawned afterwards.
  /// </summary>
  IEnumerator StaggerStart()
  {
    matchBegun = true;
    //spawn ships
    int scoreboardPosition = 0;
    int playerIndex = 0;
    
    // readyLobbyPlayerList and readyGamePlayerList are parallel lists filled together in
    // readyPlayer; playerIndex pairs entries by index.
    foreach (GameObject lobbyPlayer in readyLobbyPlayerList)
    {
      if (lobbyPlayer != null && readyGamePlayerList[playerIndex] != null)
      {
        GameObject gamePlayer = readyGamePlayerList[playerIndex];
        if (lobbyPlayer.GetComponent<lobbyPlayerManager>().playerTeamNum >= 0)
        {

          List<GameObject> teamCrew = new List<GameObject>();
          
          gamePlayer.GetComponent<playerHP>().team = lobbyPlayer.GetComponent<lobbyPlayerManager>().playerTeamNum;
          GMData.GMDataScript.livingPlayers[gamePlayer.GetComponent<playerHP>().team].Add(gamePlayer);
          lobbyPlayerManager lobbyCaptain = lobbyPlayer.GetComponent<lobbyPlayerManager>();
          
          int j = 0;
          // The crew search walks the same parallel list, so j indexes readyGamePlayerList for the
          // lobby entry at that position.
          foreach (GameObject lobbyCrew in readyLobbyPlayerList)
          {
            if (lobbyCrew != null)
            {
              lobbyPlayerManager lobbyCrewManager = lobbyCrew.GetComponent<lobbyPlayerManager>();
              if (lobbyCrewManager.playerTeamNum == lobbyCaptain.playerTeamNum &
                  lobbyCrewManager.playerCaptainNum == lobbyCaptain.playerCaptainNum)
              {
                teamCrew.Add(readyGamePlayerList[j]);
              }
            }
            
            j++;


          }
          
          gamePlayer.GetComponent<commands>().scoreboardPosition = scoreboardPosition;
          
          // A crew number of -1 marks a captain; the moderator flag checks the client's address,
          // minus its first seven characters, against serverInfo.moderators.
          RpcSetPlayerTeam(gamePlayer,
            lobbyPlayer.GetComponent<lobbyPlayerManager>().playerTeamNum,
            lobbyPlayer.GetComponent<lobbyPlayerManager>().playerCaptainNum,
            lobbyPlayer.GetComponent<lobbyPlayerManager>().playerCrewNum == -1,
            serverInfo.moderators.Contains(lobbyPlayer.GetComponent<NetworkLobbyPlayer>().connectionToClient.address.Substring(7)),
            teamCrew.ToArray(),
            scoreboardPosition);


          scoreboardPosition += 1;


          yield return new WaitForSeconds(.05f);
        }
      }
      //next in line
      
      playerIndex++;
    }

    StartCoroutine(releaseAllPlayers());
  }

  /// <summary>
  /// Winner -2 marks an aborted lobby or start: clients return to the hangar and the server
  /// refreshes the lobby at once. Any other winner shows the victory message on clients and
  /// refreshes the server's lobby 10 seconds later.
  /// </summary>
  public void endDeathmatch(int winner)
  {
    RpcEndDeathmatchForPlayers(winner);
    
    if (winner == -2)
    {
      DMManager.mainMenu.GetComponent<DMManager>().refreshLobby();
    }
    else
    {
      StartCoroutine(DelayedEnd());
    }
        
  }
  /// <summary>
  /// Disconnects the connection after one second if it still exists.
  /// </summary>
  public IEnumerator DelayedDC(NetworkConnection conn)
  {
    yield return new WaitForSeconds(1);
    if (conn != null)
    {
      conn.Disconnect();
    }
  }

  IEnumerator DelayedEnd()
  {
    yield return new WaitForSeconds(10f);
    DMManager.mainMenu.GetComponent<DMManager>().refreshLobby();
  }



  #region commands

  /// <summary>
  /// The server adds an AI directly; a client asks through its lobby player's command.
  /// </summary>
  public void AddAI(int team)
  {
    if (NetworkServer.active)
    {
      SmartRegisterAICaptain(team);
    }
    else
    {
      lobbyPlayerManager.localLobbyPM.CmdRequestAI(team);
    }
  }

  #endregion
  
  
  #region RPCs
  
  [ClientRpc]
  void RpcEndDeathmatchForPlayers(int winner)
  {
    if (winner == -2)
    {
      DMManager.mainMenu.GetComponent<DMManager>().toHangar();
    }
    else
    {
      UI_HUDManager.HUDCanvas.VictoryMessage(winner);
    }
        
  }
  
  /// <summary>
  /// Clients apply the team data; only the local player's own object also gets its crewmates, the
  /// battle UI, locked controls and a hidden, locked cursor.
  /// </summary>
  [ClientRpc]
  void RpcSetPlayerTeam(GameObject player, int team, int captainNum, bool captain, bool mod, GameObject[] crew, int scp)
  {
    if (isServer)
    {
      return;
    }
      
    
    player.GetComponent<playerHP>().team = team;
    
    player.GetComponent<playerHP>().ConfigureEyeColor(captain, mod);
    
    player.GetComponent<commands>().scoreboardPosition = scp;
    
    if (player == playercontrol.localPC)
    {
      playercontrol.localPC.GetComponent<playerCrewManager>().crewMates = new List<GameObject>(crew);
      DMManager.mainMenu.GetComponent<DMManager>().configureForBattle();
      playercontrol.localPC.GetComponent<playercontrol>().lockControls();
      Cursor.lockState = CursorLockMode.Locked;
      Cursor.visible = false;
    }
  }

  private bool SpawnAIShips()
  {
    GameObject[] aiPlayers = GameObject.FindGameObjectsWithTag("ai");
    foreach (GameObject i in aiPlayers)
    {
      AILobbyPlayer p = i.GetComponent<AILobbyPlayer>();
      
      p.SpawnInShip();

      return false;
    }
    return true;
  }

  /// <summary>
  /// Clients copy the siege enemy ship at index s of the current map into seat index p, so their
  /// ship list matches the server's.
  /// </summary>
  [ClientRpc]
  public void RpcSyncShipManifestLate(int s, int p)
  {
    captainShips[p] = AirshipGenerator.TextToSave(GMData.GMDataScript.maps[serverInfo.gameMode]
    .maps[serverInfo.map].GetComponent<SiegeMapData>().enemyShips[s].bytes);
  }
  /// <summary>
  /// Does nothing when the match has already started. Otherwise, after 4 seconds, it spawns one
  /// ship per seat with a non-empty ship, moves each seat's captain and crew aboard, then waits
  /// until no object tagged "newNode" is left before marking the match started and releasing
  /// everyone.
  /// </summary>
  private IEnumerator releaseAllPlayers()
  {
    if (GMData.GMDataScript != null && GMData.GMDataScript.matchStarted)
    {
    }
    else
    {
      Debug.Log("releasing");
      yield return new WaitForSeconds(4);
      GameObject spm = GameObject.FindGameObjectWithTag("spawnMan");
      spawnManager spawnMan = spm.GetComponent<spawnManager>();
      
      if (GMData.GMDataScript.GameMode == GameModesData.GameModes.siege)
      {
        SiegeMapData smd = GMData.GMDataScript.maps[serverInfo.gameMode]
          .maps[serverInfo.map].GetComponent<SiegeMapData>();
        
        for (var i = 0; i < smd.enemyShips.Length && i < shipsPerTeam; i++)
        {
          // Siege replaces team index 1's ships with the map's enemy ships at positions
          // shipsPerTeam + i. Team 1 has only shipsPerTeam entries in captainShips, so only that
          // many of the map's enemy ships are taken.
          captainShips[i+shipsPerTeam] = AirshipGenerator.TextToSave(GMData.GMDataScript.maps[serverInfo.gameMode]
            .maps[serverInfo.map].GetComponent<SiegeMapData>().enemyShips[i].bytes);
          RpcSyncShipManifestLate(i,i+shipsPerTeam);
        }
      }
      
      // Four spawned ships per team, indexed by seat, matching spawn points at team * 4 + seat.
      GameObject[][] spawnedShips = new GameObject[2][];
      spawnedShips[0] = new GameObject[4];
      spawnedShips[1] = new GameObject[4];
      Debug.Log("spawning ships");
      for (int team = 0; team < 2; team++)
      {
        int place = 0;
        foreach (GameObject captain in teamCaptains[team])
        {
          if (DMTeamManager.DMTM.captainShips[place + DMTeamManager.DMTM.shipsPerTeam * team] == null || DMTeamManager.DMTM.captainShips[place + DMTeamManager.DMTM.shipsPerTeam * team].objID == null || DMTeamManager.DMTM.captainShips[place + DMTeamManager.DMTM.shipsPerTeam * team].objID.Length == 0)
          {
            place++;
            continue;
          }

          bool ai = false;

          // The ship is flagged as AI when its captain is an AI or, in siege, for every team 1
          // ship.
          if ((captain != null && captain.CompareTag("ai")) || (GMData.GMDataScript.GameMode == GameModesData.GameModes.siege && team == 1))
            {
                ai = true;
            }
            // workingShip is cleared before each spawn and polled every fixed update until it is
            // non-null; after 30 seconds of fixed steps the spawn coroutine is stopped and the
            // seat gets whatever workingShip holds, which may be null.
            workingShip = null;
            Vector3 spawnPoint = spawnMan.spawnPoints[team * 4 + place].transform.position;
            Coroutine c = StartCoroutine(AirshipGenerator.AsyncFileToShip(place + shipsPerTeam * team, spawnPoint, team, ai));
            float t = 0;
            while (true)
            {
              t += Time.fixedDeltaTime;
              if (workingShip != null)
              {
                break;
              }

              if (t > 30)
              {
                if (c != null) StopCoroutine(c);
                break;
              }
              yield return new WaitForFixedUpdate();
            }
            spawnedShips[team][place] = workingShip;
            yield return new WaitForSeconds(.5f);
          
          
          place++;
        }
      }
      
      Debug.Log("spawning players");
      for (int team = 0; team < 2; team++)
      {
        int place = 0;
        foreach (GameObject lobbyCaptain in teamCaptains[team])
        {
          // Seats whose ship did not spawn are skipped, so their captain and crew are not moved.
          workingShip = spawnedShips[team][place];

          if (workingShip != null)
          {
            if (lobbyCaptain != null && !lobbyCaptain.CompareTag("ai"))
            {
              // Moving a player reads its first player controller; if that fails, the number of
              // controllers is printed and the others are still moved.
              try
              {
                var lc = lobbyCaptain.GetComponent<NetworkLobbyPlayer>().connectionToClient.playerControllers[0].gameObject;
                lc.GetComponent<playerHP>().isCaptain = true;
                lc.GetComponent<playercontrol>().RpcMoveToNewShip(lc, workingShip);
                RpcSyncInGameAlias(lc, lc.GetComponent<playerHP>().alias);
              }
              catch
              {
                print(lobbyCaptain.GetComponent<NetworkLobbyPlayer>().connectionToClient.playerControllers.Count +
                      " player controllers for player");
              }
            }
            
            foreach (GameObject lobbyCrew in teamCrews[team][place])
            {
              if (lobbyCrew != null)
              {
                try
                {
                  var lc = lobbyCrew.GetComponent<NetworkLobbyPlayer>().connectionToClient.playerControllers[0].gameObject;
                  lc.GetComponent<playercontrol>().RpcMoveToNewShip(lc, workingShip);
                  RpcSyncInGameAlias(lc, lc.GetComponent<playerHP>().alias);
                }
                catch
                {
                  print(lobbyCrew.GetComponent<NetworkLobbyPlayer>().connectionToClient.playerControllers.Count +
                        " player controllers for player");
                }
              }
            }
            
            yield return new WaitForSeconds(0.1f);
          }

          place++;
        }
      }
      
      Debug.Log("waiting for end");
      // Checked every 0.1 seconds; match time starts at 0 once the last "newNode" object is gone,
      // and clients get the time and size along with the release.
      while (true)
      {
        {
          if (GameObject.FindGameObjectsWithTag("newNode").Length == 0)
          {
            GMData.GMDataScript.matchStarted = true;
            GMData.GMDataScript.matchTime = 0;
            RpcReleaseAllPlayers(GMData.GMDataScript.matchTime, GMData.GMDataScript.matchSize);
            break;
          }
            
          yield return new WaitForSeconds(.1f);
        }
      }
    }
  }
  
  /// <summary>
  /// Has no isServer guard, so every client, a host included, releases its local player and copies
  /// match time and size before the HUD redraw.
  /// </summary>
  [ClientRpc]
  void RpcReleaseAllPlayers(float mt, int matchSize)
  {
    playercontrol.localPC.GetComponent<playercontrol>().releaseForDM();
    matchBegun = true;
      
    GMData.GMDataScript.matchTime = mt;
    GMData.GMDataScript.matchSize = matchSize;
      
    GMData.GMDataScript.matchStarted = true;
      

    UI_HUDManager.HUDCanvas.RedrawVictoryHUD();
  }
  #endregion RPCs
  #endregion
}
