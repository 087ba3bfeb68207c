/*
 * Keeps look sensitivity in step between a slider, the player and camera components, and the
 * "sensitvity" preference.
 */
using UnityEngine;
using UnityEngine.UI;

public class adjustLookSense : MonoBehaviour {

	public GameObject player;
	public GameObject cam;

	void Awake(){
		// A stored 0 counts as unset, so the slider's own value is saved instead. A stored value
		// below 2 is raised to 2 on the slider only.
		if(PlayerPrefs.GetFloat("sensitvity") != 0){
			gameObject.GetComponent<Slider>().value = PlayerPrefs.GetFloat("sensitvity");
			if(gameObject.GetComponent<Slider>().value < 2){
				gameObject.GetComponent<Slider>().value = 2;
			}
		}
		else{
			PlayerPrefs.SetFloat("sensitvity", gameObject.GetComponent<Slider>().value);
		}
	}

	public void adjust(){
		player.GetComponent<playercontroller>().sensitivity = gameObject.GetComponent<Slider>().value;
		cam.GetComponent<camera>().sensitivity = gameObject.GetComponent<Slider>().value;
		PlayerPrefs.SetFloat("sensitvity", gameObject.GetComponent<Slider>().value);
	}
}
