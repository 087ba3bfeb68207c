/*
 * Controls the single HUD canvas. Awake keeps the first instance in HUDCanvas and destroys later
 * copies. The huds flags choose whether the menu and HUD containers are shown, and setting the hud
 * bit locks the cursor. Other methods update the three tool slots, run a blackout fade in Update,
 * and show the victory screen. The victory screen gets winner text, one blip per ship, and a
 * delayed return to the hangar. The button handlers forward to the local player or the main menu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Collections;

public class UI_HUDManager : MonoBehaviour {

	public static UI_HUDManager HUDCanvas;
	
	public GameObject hitpointsUI;
	public GameObject scrapUI;
	public GameObject waterOverlay;
	public Animator a;


	// FLAGS
	public enum hudState
	{
		none = 0,
		/// <summary>
		/// These are bit flags: menus is 2 and hud is 4, so both together is 6.
		/// </summary>
		menus = 1 << 1,
		hud = 1<<2
	}
	// What each HUD-dependent control needs set in huds (playerBrain, controlStation).
	public static class HUDFlags {
		/// <summary>
		/// Both constants equal hud, so these controls only need the hud bit set.
		/// </summary>
		public const hudState Interactables = hudState.hud, HUD_drive = hudState.hud;
	}

	// containers
	public GameObject HUDContainer, MenuContainer;

	// TOOLS HUD
	[SerializeField]
	private Sprite[] toolIcons;

	[SerializeField]
	private Image[] slotImages, toolImages;

	[SerializeField]
	private Color equipedColor, emptyColor;


	private hudState _huds;

	//BLACKOUT ANIMATION
	[SerializeField]
	private AnimationCurve blackoutCurve;

	public Image blackoutImage;
	public float blackoutTimer;
	private Color boColor = Color.black;


	// VICTORY SCREEN

	[SerializeField]
	private Text victoryText;

	[SerializeField]
	private Color blueTeam;

	[SerializeField]
	private Color redTeam;

	[SerializeField]
	private RawImage[] shipBlips;

	[SerializeField]
	private Rect[] blipPositions;


	// INGAME MENUS
	public hudState huds {

		get {
			return _huds;
		}
		// The containers change only when MenuContainer is assigned. Clearing the hud bit does not
		// unlock the cursor here.
		set {
			_huds = value;

			if (MenuContainer != null) {
				MenuContainer.SetActive (((hudState.menus & value) > 0));
				HUDContainer.SetActive (((hudState.hud & value) > 0));
				if (((hudState.hud & value) > 0)){  // flip lock for main game
					Cursor.lockState = CursorLockMode.Locked;
					Cursor.visible = false;
				} 
			}
		}
	}

	
	// These animations are kind of late given their order in hierarchy, but these string requests are called at death and not consitently
	private int youDiedHash;
	
	void Awake (){
		if (HUDCanvas == null) {
			HUDCanvas = this;
		} else {
			GameObject.Destroy (this.gameObject);
		}
		
		youDiedHash = Animator.StringToHash ("youDied");
	}

	/// <summary>
	/// -1 highlights no slot, and a negative tool hides each of the three icons.
	/// </summary>
	void Start (){

		SetActiveSlot (-1);
		FillToolSlot (0, -1);
		FillToolSlot (1, -1);
		FillToolSlot (2, -1);
	}

	public void SetActiveSlot (int slot){
		// The slot count is fixed at three, so slotImages needs at least three entries.
		for (int i = 0; i < 3; i++) {
			if (i != slot)
				slotImages [i].color = emptyColor;
			else
				slotImages [i].color = equipedColor;
		}
	}

	void Update(){
		if (blackoutTimer > 0f) {
			// The timer drains at twice real time, so a value of 1 fades out over half a second,
			// with alpha taken from the curve.
			blackoutTimer -= Time.deltaTime * 2f; // 1/2 time

			boColor.a = blackoutCurve.Evaluate (blackoutTimer);
			blackoutImage.color = boColor;
		}
	}

	/// <summary>
	/// tool indexes toolIcons; any negative value hides the slot's icon instead.
	/// </summary>
	public void FillToolSlot(int slot, int tool){
		if (tool >= 0) {
			toolImages [slot].enabled = true;
			toolImages [slot].sprite = toolIcons [tool];
		} else {
			toolImages [slot].enabled = false;
		}
	}

	/// <summary>
	/// The hangar transition starts whatever the winner is. Values other than -1, 0 and 1 leave the
	/// text unchanged.
	/// </summary>
	public void VictoryMessage(int winner){
		StartCoroutine (delayedToHangar ());
		switch (winner) {
		case -1:
			victoryText.text = "Tie!";
			break;
		case 0:
			victoryText.text = "Blue Team Wins!";
			break;
		case 1:
			victoryText.text = "Red Team Wins!";
			break;
		}
	}

	IEnumerator delayedToHangar(){
		yield return new WaitForSeconds (1f);
		// Menus are opened only if the cursor is still locked, that is, while the game HUD is in
		// control.
		if (Cursor.lockState == CursorLockMode.Locked) {
			playercontrol.localPC.GetComponent<playercontrol>().menusOn();
		}
		yield return new WaitForSeconds (8f);
		// The player is sent to the hangar nine seconds after VictoryMessage.
		DMManager.mainMenu.GetComponent<DMManager>().toHangar();
	}

	public void RedrawVictoryHUD(){
		if (GMData.GMDataScript.shipManagers == null | playercontrol.localPC == null)
			return;
		// continousIndex counts blips across both teams, while onSide restarts at zero for each
		// team.
		int continousIndex = 0;
		for( int i = 0; i < 2; i++){
			int onSide = 0;

			foreach(shipManager ship in GMData.GMDataScript.shipManagers[i]){
				if(ship == null)
					continue;
				shipBlips[continousIndex].gameObject.SetActive(true);
				if(playercontrol.localPC.GetComponent<playercontrol>().homeShip != ship.gameObject){
					// Team 0 gives blueTeam and team 1 gives redTeam; the local player's home ship
					// is drawn in equipedColor instead.
					shipBlips [continousIndex].color = blueTeam*(1-ship.team) + redTeam*ship.team;
				} else {
					shipBlips [continousIndex].color = equipedColor;
				}
				

				// Team 0 gets sign -1 and team 1 gets +1. So team 0 blips sit at x = -40, -60, -80
				// and team 1 blips at 40, 60, 80.
				shipBlips[continousIndex].GetComponent<RectTransform>().anchoredPosition = new Vector2((onSide*20*(2*i - 1)) + (40 * (2*i - 1)), 0);

				// Dead (no pressure) wins over disabled (grounded or without propellers) when both are set.
				if((shipManager.disabledStatus.pressureless & ship.shipState) > 0){ // Dead
					shipBlips [continousIndex].uvRect = blipPositions [1];
				} else if(((shipManager.disabledStatus.grounded | shipManager.disabledStatus.clipped) & ship.shipState) > 0){ // Disabled
					shipBlips [continousIndex].uvRect = blipPositions [2];
				} else { // Alive
					shipBlips [continousIndex].uvRect = blipPositions [0];
				}
				


				continousIndex += 1;
				onSide += 1;
			}
		}


		// Eight blips are expected; any not filled above are hidden.
		for (int i = continousIndex; i < 8; i++) { // remove unused ship blips
			shipBlips [i].gameObject.SetActive (false);
		}
	}

	// BUTTONS
	public void SuicideButton(){
		playercontrol.localPC.GetComponent<playerHP> ().Suicide ();
	}

	public void ReturnToHangarButton(){
		// The multiBattleBegin menu is tried first; the DMManager menu is used only when that is
		// absent.
		if(menus.mainMenu != null){
			menus.mainMenu.GetComponent<multiBattleBegin> ().toHangar ();
		}
		else if (DMManager.mainMenu != null) {
			DMManager.mainMenu.toHangar();
		}
	}

	public void DeathMessage(){
		a.SetTrigger (youDiedHash);
	}
}
