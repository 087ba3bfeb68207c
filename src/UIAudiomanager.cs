/*
 * Keeps the first instance in UIAM across scene loads, destroys any later copy, and exposes three
 * audio sources.
 */
using UnityEngine;

public class UIAudiomanager : MonoBehaviour {

	public static UIAudiomanager UIAM;

    public AudioSource mouseover, click, ding;
	// Use this for initialization
	void Awake () {
	    if(UIAM == null){
            DontDestroyOnLoad(gameObject);
            UIAM = this;
        }
        else if ( UIAM != this){
            Destroy(gameObject);
        }
	}

}
