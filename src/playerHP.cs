using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking;
using TMPro;

public class playerHP : NetworkBehaviour {
	[SerializeField]GameObject deadBody;
	[SyncVar]
	public int team;
	public string alias;
	float _hp;
	public float hpMax;
	bool dead;
	public bool isCaptain, isMod;
	//new accoutrement abilites
	public int helmet = 0;//0 - none 1- winged 2-crested
	public int rightLowerLeg = 0;

	[SerializeField]float slowMod;
	[SerializeField]Transform uiAnchor;
	[SerializeField]TextMeshPro nameplate;
	Vector3 lastVel;
	[SerializeField]playercontrol pc;
	[SerializeField]CharacterController cc;
	public Material[] TeamEyeColors;
	[SerializeField]float npSize, angleFade;
	[SerializeField]bool drawNameTag;

	//Fall Damage values
	bool FDImmune;
	int FDImmuneTimer;
	public float FDThreshold = 1.0f;
	public float FDGain = 4.0f;
	float fallTime;
	[SerializeField]float damageSlowRecoverySpeed;
	GameObject body;

	//Bonus HP to make players last a bit longer in death match due to the often linear nature of the arenas
	float bonusHP = 100;

	public float hp{
		get{
			return _hp;
		}
		set{
			// Positive on damage and negative on healing. With slowMod 0.01, a 30 HP hit lowers
			// damageSlow by 0.3, while healing raises it, capped at 1.
			float delHp = _hp - value;
			_hp = value;
			if(isLocalPlayer){
				pc.damageSlow = Mathf.Clamp01(pc.damageSlow - delHp * slowMod);
				UI_HUDManager.HUDCanvas.GetComponent<UI_HUDManager>().hitpointsUI.GetComponent<UI_playerHP>().updateBar();
				checkForDead();
			}else if(hp <= 0){
				if(pc.rend != null){
					popBody();
					transform.position = new Vector3(0,-20,0);

					foreach(GameObject thing in pc.TPSkele.GetComponent<thirdPersonAnimationManager>().tools){
						thing.SetActive(false);
					}
				}
			}else if(hp >= hpMax*0.99f && pc.skeleton != null){
				pc.skeleton.SetActive(true);
			}

			// HP above hpMax, such as bonusHP, still clamps to full glow.
			pc.TPSkele.GetComponent<thirdPersonAnimationManager>().SetGlow(Mathf.Clamp01(hp/hpMax));
		}
	}
	public void SetAlias(string a){
		alias = a;
        nameplate.text = a;
		if (!isLocalPlayer) {
			if (pc.rend != null) {
	            thirdPersonAnimationManager tpam = pc.skeleton.GetComponent<thirdPersonAnimationManager>();
				DecodeAlias (a);
				tpam.playerDummy.ConfigureBody(isCaptain,isMod,helmet,rightLowerLeg);
	        }
		}else {
			DecodeAlias (a);
		}

    }
	void DecodeAlias(string a){
		string loweralias = a.ToLower ();
		//helmet set
		if (a.Length % 2 == 1) {
			helmet = 1;
		} else {
			helmet = 0;
		}
		//Alias is a high rank
		if (loweralias.Contains ("sir") | loweralias.Contains ("dame") | loweralias.Contains ("lord") |
			loweralias.Contains ("lady") | loweralias.Contains ("count") | loweralias.Contains ("baron")) {
			helmet = 2;
		}

		//Does it have a space or underscore?
		if (a.Contains ("_") | a.Contains (" ")) {
			// This is never set back to 0, so it stays at 1 for any later alias.
			rightLowerLeg = 1;
		}
	}

	void Awake(){
		_hp = hpMax;

		UI_HUDManager.HUDCanvas.GetComponent<UI_HUDManager>().hitpointsUI.GetComponent<UI_playerHP>().updateBar();
		//Server doesn't need this
		if(isServer){
			Destroy(uiAnchor.gameObject);
		}
	}

	void LateUpdate(){
		PositionNameTag();
	}
	public void PositionNameTag(){
		if(drawNameTag){
			uiAnchor.rotation = Camera.main.transform.rotation;
			uiAnchor.Rotate (180,180,0,Space.Self);
			Color c = nameplate.color;
			//World space size equal based on trigonometry
			Vector3 v3ScreenPos = Camera.main.WorldToViewportPoint(nameplate.transform.position);
			// This is the viewport width of one world unit beside the plate. Dividing by it keeps
			// the on-screen size fixed: if one unit spans 0.05, the scale is 20*npSize.
			float thatpXDiff = (Camera.main.WorldToViewportPoint (nameplate.transform.position + nameplate.transform.right).x - v3ScreenPos.x);
			nameplate.transform.localScale = (Vector3.one/thatpXDiff)*npSize;
			//Name fade
			v3ScreenPos = Camera.main.WorldToViewportPoint(transform.position+Vector3.up*0.4f);
			// Full opacity up to 90 units from the camera, fading to zero at 100. At 95 units the
			// alpha is halved.
			float distFade = Mathf.Clamp01 ((100-v3ScreenPos.z)/10);
			v3ScreenPos.z = 0;
			v3ScreenPos.x -= 0.5f;
			v3ScreenPos.y -= 0.5f;
			// Fades out as the tag moves from the viewport centre toward angleFade.
			c.a = Mathf.Clamp01((angleFade - (v3ScreenPos).magnitude)/angleFade)*distFade;
			nameplate.color = c;
		}
	}

	/// <summary>
	/// Bleeds HP above hpMax away at up to 25 per second. The 100 bonus HP from a reset is gone
	/// after four ticks.
	/// </summary>
	public IEnumerator DecayHP(){
		while (hp > hpMax) {
			yield return new WaitForSeconds (1.0f);
			float damage = Mathf.Clamp (hp - hpMax,0,25);
			CmdSendDamage (damage, gameObject);
			hp -= damage;
		}
	}

	public void ConfigureEyeColor(bool captain, bool mod){
		// Name tags show only for remote teammates on clients. Everyone else loses the anchor, and
		// PositionNameTag never touches it because drawNameTag stays false.
		if (team == lobbyPlayerManager.localLobbyPM.playerTeamNum & !isLocalPlayer & !isServer) {
			drawNameTag = true;
		} else {
			Destroy (uiAnchor.gameObject);
		}
		isCaptain = captain;
		isMod = mod;
		if (pc.rend != null) {
			//3rd person Colorable config
			thirdPersonAnimationManager tpam = pc.skeleton.GetComponent<thirdPersonAnimationManager>();
			// Renderer.materials hands back a copy, so each edited array has to be assigned back.
			// team is clamped so only the first two colours are used.
			Material[] mats = tpam.ColorableRends[0].materials;
			mats[1] = TeamEyeColors[Mathf.Clamp(team,0,1)];
			tpam.ColorableRends[0].materials = mats;

			mats = tpam.ColorableRends[1].materials;
			mats [2] = TeamEyeColors[Mathf.Clamp(team,0,1)];
			tpam.ColorableRends[1].materials = mats;

			mats = tpam.ColorableRends[2].materials;
			mats [1] = TeamEyeColors[Mathf.Clamp(team,0,1)];
			tpam.ColorableRends[2].materials = mats;
			mats = tpam.ColorableRends[3].materials;

			mats [3] = TeamEyeColors[Mathf.Clamp(team,0,1)];
			tpam.ColorableRends[3].materials = mats;
			//Colorable rends config over
			tpam.playerDummy.ConfigureBody (captain, mod, helmet, rightLowerLeg);
		}
	}
	[Command]//Send damage to the server
	public void CmdSendDamage(float damage, GameObject target){
		float hpBefore = target.GetComponent<playerHP> ().hp;
		//A host's own player (isLocalPlayer here) already lowered the hp where it dealt the hit
		if (!isLocalPlayer) target.GetComponent<playerHP> ().hp -= damage;
		RpcPropagateDamage (damage,target);
		//If damage from hit kills the target, report kill to Gamemode (deathmatch, domination, and sand) So they don't have to inefficiently loop through the whole player list every frame
		if (hpBefore - damage <= 0) {
			GMData.GMDataScript.AddScoreboardEntry (gameObject, gameObject.GetComponent<commands> ().scoreboardPosition, target, 2, 0);
		}
	}

	[ClientRpc]
	void RpcPropagateDamage(float damage, GameObject target){
		//Prevents entries from duplicating on local clients (who are already calling AddScoreboardEntry)
		if (!isServer && target.GetComponent<playerHP> ().hp - (isLocalPlayer ? 0 : damage) <= 0) {
			GMData.GMDataScript.AddScoreboardEntry (gameObject, gameObject.GetComponent<commands> ().scoreboardPosition, target, 2, 0);
		}
		// The server already applied the damage in the command, and the sender applied it locally,
		// so only the remaining clients subtract it here.
		if (isServer | isLocalPlayer) {
			return;
		}
		target.GetComponent<playerHP> ().hp -= damage;

	}
	public void ResetHp(){
		hp = hpMax + bonusHP;
	}
	[Command]
	public void CmdResetHP(GameObject target){
		if (NetworkManager.singleton.maxConnections < 2) {
			return;
		}
		// Restores hpMax plus bonusHP, which DecayHP then bleeds back down to hpMax.
		target.GetComponent<playerHP> ().hp = target.GetComponent<playerHP> ().hpMax + bonusHP;
		RpcPropagateReset (target);
	}
	[ClientRpc]
	public void RpcPropagateReset(GameObject target){
		// The server already set this in the command, and the owning client reset itself in
		// checkForDead.
		if (playercontrol.localPC == target || isServer) {
			return;
		}
		target.GetComponent<playerHP> ().hp = target.GetComponent<playerHP> ().hpMax + bonusHP;
	}
	public void fallDmgImmune(){
		fallTime = 0;
		FDImmune = true;
	}
	void FixedUpdate(){
		//Called on owning client calculations.
		if (isLocalPlayer) {
			pc.damageSlow = Mathf.Lerp (pc.damageSlow,1,damageSlowRecoverySpeed);
			//Fall dmg imunity used for after respawn and repelling
			if (!FDImmune) {
				//Fall DMG Check
				if ((cc.isGrounded | pc.ladderMode) && fallTime > FDThreshold) {
					// Damage grows with the square of the airtime past the threshold. With
					// FDThreshold 1, FDGain 4 and 3 s airborne, that is (3-1)^2*4 = 16 HP.
					float fallHP = Mathf.Pow (fallTime - FDThreshold, 2.0f) * FDGain;

					// A fall that is lethal outright leaves the player immune, so the respawn
					// frames cannot land a second fall hit.
					if (fallHP > hpMax) {
						FDImmune = true;
					}
					fallTime = 0;
					//Inflict HP Damage
					CmdSendDamage (fallHP, gameObject);
					hp -= fallHP;
				} else {
					//Update fall time if not grounded or on ladder
					if (!cc.isGrounded & !pc.ladderMode) {
						fallTime += Time.fixedDeltaTime;
					} else if (cc.isGrounded | pc.ladderMode) {
						fallTime = 0;
					}
				}
			} else {
				// Immunity lasts 31 fixed steps. fallTime is frozen meanwhile, so callers reset it
				// with fallDmgImmune or resetFallTimer.
				FDImmuneTimer++;
				if (FDImmuneTimer > 30) {
					FDImmuneTimer = 0;
					FDImmune = false;
				}
			}
		}
	}
	public void resetFallTimer(){
		fallTime = 0;
	}
	void popBody(){
		// Only one ragdoll at a time. Destroy after 5 s empties body again.
		if(body == null){
			body = Instantiate(deadBody);
			body.GetComponent<PlayerDummy>().ConfigureBody(isCaptain,isMod,helmet,rightLowerLeg);
			if(!pc.isLocalPlayer){
				pc.skeleton.SetActive(false);
			}
			// The body is placed at the player's local offset and then detached so it no longer
			// follows.
			body.transform.SetParent(transform);
			body.transform.localPosition = new Vector3(0,-0.625f,0);
			body.transform.localRotation = Quaternion.identity;
			body.transform.parent = null;//Freeeeeee
			Rigidbody[] rigs = body.GetComponentsInChildren<Rigidbody>();
			foreach(Rigidbody rb in rigs){
				rb.AddExplosionForce(100,body.transform.position+Vector3.up*0.5f,0,1);
			}
			Destroy(body,5);
		}
	}
	public void Suicide(){
		if(!dead && hp > 0){//Can't be already dead
			CmdSendDamage(300,gameObject);
			hp -= 300;
		}
	}

	void checkForDead(){
		if(hp <= 0){
			pc.menusOff ();
			//Kills player and spawns body; Resets HP
			popBody();
			hp = hpMax + bonusHP;
			//Dead only after the reset, whose setter runs this check again; the respawn's reset clears it
			dead = true;
			//Deactivate any activated items (turrets) and set facing to get out of turret mode if applicable
			if (pc.cam != null) {
				if (pc.cam.GetComponent<playerBrain> ().activePart != null) {
					pc.cam.GetComponent<playerBrain> ().activePart.GetComponent<Activatable> ().Deactivate (pc.cam);
				}
			}
			switch(GMData.GMDataScript.GameMode){
			case GameModesData.GameModes.dm:
			case GameModesData.GameModes.siege:
			case GameModesData.GameModes.escort:
				if (isLocalPlayer) {
					pc.lockControls ();
					pc.cam.GetComponent<cameraControl> ().UnZoom ();
				}
				//unplaforms platform
				pc.activePlatform = null;
				//take a quick look back at your death platform
				Vector3 bloc = transform.position;
				// Steps 2 units back from the camera's horizontal facing and 2 up, then looks at
				// the death spot. A forward of (0,0,1) gives an offset of (0,2,-2).
				transform.position -= (Vector3.Scale (pc.cam.transform.forward, new Vector3 (1, 0, 1)) - Vector3.up) * 2f;
				pc.cam.transform.LookAt (bloc);

				//dropping items
				this.gameObject.GetComponent<playerInventory> ().dropAll ();
				//respawn the player back at the lobby
				//(a host's player too; a dedicated server has no local player)
				if(isLocalPlayer)
					StartCoroutine (respawn());
				break;
			case GameModesData.GameModes.sand:
			case GameModesData.GameModes.multiSand:
				StartCoroutine (DecayHP());
				pc.activePlatform = null;
				pc.newPlat = true;
				GetComponent<playerInventory> ().dropAll ();
				pc.cam.GetComponent<cameraControl> ().UnZoom ();
				
				if (pc.homeShip != null && pc.homeShip.GetComponent<shipProps> ().reconPods.ToArray ().Count () > 0) {
					reconPod[] reconArray = gameObject.GetComponent<playercontrol> ().homeShip.GetComponent<shipProps> ().reconPods.ToArray ();
					//Shuffle array so the respawn pod is picked at random
					int rand = 0;
					reconPod entry;
					for(int i = 0; i < reconArray.Length; i++){
						entry = reconArray[i];
						// Upper bound is exclusive, so this is a uniform shuffle and reconArray[0]
						// is a random pod.
						rand = Random.Range(i,reconArray.Length);
						reconArray [i] = reconArray [rand];
						reconArray [rand] = entry;
					}
					//At first random
					reconPod chosenPod = reconArray[0];

				//choose appropriate rotation
					transform.forward = Mathf.Abs(chosenPod.transform.up.y) > 0.1 ? -chosenPod.transform.right : -chosenPod.transform.up;
					//reset vertical rotation
					pc.cam.GetComponent<cameraControl>().v3Rotate.x = 0;
				//move ontop of platform properly and reset HP
					gameObject.transform.position = chosenPod.transform.TransformPoint(chosenPod.GetComponent<reconPod>().respawnPosition);
					CmdResetHP (gameObject);
					
				} else {
					// The spawn point fallback also needs the immunity, since the teleport can
					// leave fallTime above the threshold.
					FDImmune = true;
					transform.position = GameObject.FindGameObjectWithTag("spawnMan").GetComponent<spawnManager>().playerSpawn.transform.position;
					CmdResetHP (gameObject);
				}
				break;
			}
		}else{
			dead = false;
		}
	}
	IEnumerator respawn(){
		//Sift through ships to find one with respawn chambers
		shipManager chosenShip = null;
		// The home ship is used only if it matches the team, has pods and has pressure. Otherwise
		// the original home ship is taken without these checks.
		if (pc.homeShip != null && pc.homeShip.GetComponent<shipManager> ().team == team && pc.homeShip.GetComponent<shipManager> ().sProps.reconPods.ToArray ().Count () > 0 && pc.homeShip.GetComponent<shipManager>().pressureMax > 0){
			chosenShip = pc.homeShip.GetComponent<shipManager> ();
		}else if(pc.originalHomeShip != null){
			chosenShip = pc.originalHomeShip.GetComponent<shipManager> ();
			pc.homeShip = pc.originalHomeShip;
		}
		int rand; 
		reconPod[] pods;
		reconPod chosenPod = null;

		while(true){

			if(chosenShip != null && chosenShip.sProps.reconPods.ToArray().Count() > 0){
				//Shuffle List
				pods = chosenShip.sProps.reconPods.ToArray();
				rand = 0;
				reconPod entry;
				for(int i = 0; i < pods.Length; i++){
					entry = pods[i];
					rand = Random.Range(i,pods.Length);
					pods[i] = pods[rand];
					pods[rand] = entry;
				}
	
				//Start off with no pod
				chosenPod = null;

				//Go over the list and pick a pod that isn't busy. If all are busy, choose no pod leaving the player stranded
				foreach(reconPod pod in pods){
					if(!pod.busy){
						chosenPod = pod;
						//Set pod as busy so nobody else can take it
						CmdSetPodBusy (chosenPod.gameObject,true);
						break;
					}
				}
				if(chosenPod != null){
					//Wait for shipManager
					float t = 0;
					while(true){
						yield return new WaitForFixedUpdate();
						// Lower ship efficiency stretches the wait: 5 s at efficiency 1, 10 s at
						// 0.5. At 0 the pod is released and the search starts over.
						t+=Time.fixedDeltaTime*chosenShip.efficiency;
						if(t > 5){
							break;
						}
						if (chosenShip.efficiency == 0) {
							CmdSetPodBusy (chosenPod.gameObject, false);
							chosenPod = null;
							break;
						}
					}

					// If the ship has lost all its pressure after the wait, the death is
					// permanent.
					if (chosenShip.pressureMax > 0) {
						if (chosenPod != null && chosenPod.gameObject.activeSelf) {
							pc.releaseControls ();
							CmdSetPodBusy (chosenPod.gameObject, false);
							//reset inventory
							gameObject.GetComponent<playerInventory> ().dropAll ();
							gameObject.transform.position = chosenPod.transform.TransformPoint (chosenPod.GetComponent<reconPod> ().respawnPosition);
							//platform for antigrav climbing
							pc.newPlat = true;
							pc.activeGlobalPlatformPoint = transform.position;
							// Anchors the player to the ship's root so they move with it from the
							// first frame.
							pc.activeLocalPlatformPoint = chosenPod.transform.root.InverseTransformPoint (transform.position);
							pc.activePlatform = chosenPod.transform.root;
							//choose appropriate rotation
							transform.forward = Mathf.Abs(chosenPod.transform.up.y) > 0.1 ? -chosenPod.transform.right : -chosenPod.transform.up;
							//reset vertical rotation
							pc.cam.GetComponent<cameraControl>().v3Rotate.x = 0;
							resetFallTimer ();
							FDImmune = true;
							pc.speedMod = 1.0f;
							//Reset the player's HP
							CmdResetHP (gameObject);
							//Decay
							StartCoroutine (DecayHP ());
							break;
						}
					} else {
						DMKillPlayer ();
						break;
					}
				}//Else, wait for server update (have ships update this list instead of constantly updating on the client every time the process loops)
				// When every pod is busy, this retries every 0.25 s until one frees up.
				yield return new WaitForSeconds (0.25f);
			}else{
				DMKillPlayer ();
				break;

			}
		}
	}
	void DMKillPlayer(){
		if (isLocalPlayer) {
			UI_HUDManager.HUDCanvas.DeathMessage ();
			ChatManager.chatManager.AddMessage ("No suitable respawn chamber. You have been permanently killed.", null, Color.white, FontStyle.Italic, false);
			CmdReportDeath(gameObject);
			gameObject.GetComponent<playercontrol> ().lockControls ();
		}
		transform.position = GameObject.FindGameObjectWithTag("spawnMan").GetComponent<spawnManager>().playerSpawn.transform.position;
		// Faces the player horizontally toward the world origin.
		transform.rotation = Quaternion.LookRotation (-new Vector3 (transform.position.x, 0, transform.position.z), Vector3.up);
	}
	[Command]
	void CmdSetPodBusy(GameObject pod, bool busyState){
		pod.GetComponent<reconPod> ().busy = busyState;
		RpcSetPodBusy (pod, busyState);
	}
	[ClientRpc]
	void RpcSetPodBusy(GameObject pod, bool busyState){
		// The command already set the flag on the server.
		if (isServer) {
			return;
		}
		pod.GetComponent<reconPod> ().busy = busyState;
	}
	[Command]
	void CmdReportDeath(GameObject deadPlayer){
		GMData.GMDataScript.listAsDead (deadPlayer);
	}
	//Called when the gameObject gets destroyed
	void OnDestroy(){
		//If the game controller exists or the server instance is the player key being destroyed, call reportDeath
		if(NetworkServer.active && GMData.GMDataContainer != null){
			GMData.GMDataScript.listAsDead (gameObject);
			//Deactivate Activated Objetcts
			if (pc.cam != null) {
				if (pc.cam.GetComponent<playerBrain> ().activePart != null) {
					pc.cam.GetComponent<playerBrain> ().activePart.GetComponent<Activatable> ().Deactivate (pc.cam);
				}
			}
		}
	}

}
