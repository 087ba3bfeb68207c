using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base for ship objects crew can use; children override Activate, Deactivate and ActivateAbortion,
/// and TryActivate picks instant or held activation.
/// </summary>
public class Activatable : NetworkBehaviour
{	
	public bool channelled; // if yes, then player must channel to activate
	public float channelTime; // channelling duration
	public bool channelling;
	public shipManager sm; // ship manager for the ship the activatable is part of

	private playerBrain lastAct; // activator on channelling coroutine, needed in onDisable in case crew dies mid-channel
    private float spd = 1f;

	public virtual void Awake(){
		GetComponent<shipPart>().initialize += Init;
	}

	// brain calls this when the activate key is pressed
	// all activations (unless specified otherwise in the child script) start with this func
	public void TryActivate(GameObject activator){
		// A second press while channelling is ignored, so only one Channel coroutine runs per
		// object.
		if (channelled & !channelling) {
			lastAct = activator.GetComponent<playerBrain> ();
			StartCoroutine (Channel (lastAct)); // start channelling if it hasnt activated yet
		} else if (!channelled) {
			Activate (activator); // activate normally
		}
	}

	// called when parts are initialized
	public virtual void Init(){
		sm = this.transform.root.GetComponent<shipManager> ();
	}


	// default activation funcs. Other scripts that derive from activatable can (and will) override these however they please
	
	public virtual void Activate(GameObject activator){
	}
	public virtual void Deactivate(GameObject activator){
	}
	public virtual void ActivateAbortion(GameObject activator){ // called when chanelling is canceled
	}
		
	/// <summary>
	/// If the object is disabled mid-channel the coroutine stops without its cleanup, so the
	/// activator's speed and the crosshair spin are restored here instead.
	/// </summary>
	private void OnDisable(){
		ExtraDisable ();
		if (channelling) {
		    lastAct.pc.speedMod = spd;
			CrosshairManager.crosshair.spinOverride = 0f;
			channelling = false;
		}
	}

	public virtual void ExtraDisable(){
	}

	// returns a message that will be displayed on playercontrol while the player looks at the object
	public virtual string GetNote(){ return "null"; }


	
	/// <summary>
	/// Freezes the activator (speedMod 0) until the hold finishes or is broken; the saved speed is
	/// put back on both exits.
	/// </summary>
	private IEnumerator Channel(playerBrain activator){
		channelling = true;
        spd = activator.pc.speedMod;
        activator.pc.speedMod = 0f;
        float t = 0f;
		while (true) {
			
			yield return new WaitForEndOfFrame ();
		
			// Enemy crew progress at a tenth of the rate, e.g. a 2 s channelTime takes 20 s for an
			// enemy.
			if (sm.team == activator.pc.hpModule.team || activator.pc.homeShip == sm.gameObject) {
				t += Time.deltaTime;
			} else { // enemies channel slowly
				t += Time.deltaTime/10;
			}
			CrosshairManager.crosshair.spinOverride = t / channelTime;

			// Releasing E or looking away aborts; the abort check runs before the finish check, so
			// letting go on the last frame still aborts.
			if (!Input.GetKey (KeyCode.E) || activator.passTarg != this.gameObject) { // stop state of channelling
                activator.pc.speedMod = spd;
                ActivateAbortion (activator.gameObject);
				activator.UpdateCH ();
				break;
			} else if (t >= channelTime) { // finish state
                activator.pc.speedMod = spd;
                Activate (activator.gameObject);
				activator.UpdateCH ();
				break;
			}
		}
		CrosshairManager.crosshair.spinOverride = 0f;
		channelling = false;
	}
}
