/*
 * Binds a slider to the player's maximum speed and the "speed" preference. At startup, a stored
 * value under 5, including an unset 0, is replaced by 10 and applied.
 */
using UnityEngine;
using UnityEngine.UI;

public class adjustMoveSense : MonoBehaviour {

	public GameObject player;

	void Awake(){

		float forwardVal = PlayerPrefs.GetFloat("speed");
		if(forwardVal < 5){
			forwardVal = 10;
			PlayerPrefs.SetFloat("speed", 10);
		}
		gameObject.GetComponent<Slider>().value = forwardVal;
		adjust();
	}
	
	public void adjust(){
		player.GetComponent<playercontroller>().speedMax = gameObject.GetComponent<Slider>().value;
		PlayerPrefs.SetFloat("speed", gameObject.GetComponent<Slider>().value);
	}
}
