using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

/// <summary>
/// Main menu action that leaves a battle for the hangar.
/// </summary>
public class multiBattleBegin : MonoBehaviour {

	public void toHangar() {
		if(DMManager.mainMenu != null) {
			DMManager.mainMenu.toHangar();
		}
		else {
			NetworkManager.Shutdown();
			SceneManager.LoadScene(0);
		}
	}
}
