/*
 * Shows frames per second, averaged over windows just over a quarter second long: 15 frames in
 * 0.26 s shows 57.69.
 */
using UnityEngine;
using UnityEngine.UI;

public class frameTime : MonoBehaviour {

	Text tRef;
	int i;
	float ftMax;
	float timePased;
	int updatesPerSecond = 4;

	void Start () {
		tRef = gameObject.GetComponent<Text>();
	}

	void Update () {
		i += 1;
		timePased += Time.deltaTime;
		if (timePased > 1f / updatesPerSecond) {
			tRef.text = (i / timePased).ToString ("F");
			i = 0;
			timePased = 0;
		}
	}
}
