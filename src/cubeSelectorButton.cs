/*
 * Sends its stored part index to the nearest cubeDepot at or above it.
 */
using UnityEngine;
using UnityEngine.UI;

public class cubeSelectorButton : MonoBehaviour {

	public int index;

	public void sendIndex(){
		gameObject.GetComponentInParent<cubeDepot>().updateIndex(index);
	}
}
