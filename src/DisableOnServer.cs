/*
 * On Start, disables this object's Camera when a network server is running.
 */
using UnityEngine;
using UnityEngine.Networking;
public class DisableOnServer : MonoBehaviour {
	private void Start () {
		if(NetworkServer.active)
			GetComponent<Camera>().enabled = false;
	}
}
