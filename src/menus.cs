using UnityEngine;

/// <summary>
/// Marks the lobby's main menu object so other code can hide it.
/// </summary>
public class menus : MonoBehaviour {
	public static GameObject mainMenu;

	void Awake() {
		mainMenu = gameObject;
	}
}
