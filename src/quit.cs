/*
 * Quits the running application when close is invoked on this component.
 */
using UnityEngine;
using UnityEngine.UI;

public class quit : MonoBehaviour {

	void close(){
		Application.Quit();
	}

}
