/*
 * At start, sets this element's height to minus half the menu's height, less 2.5, and keeps its
 * width.
 */
using UnityEngine;

public class rescaleSlider : MonoBehaviour {

	public GameObject menu;

	// Use this for initialization
	void Start () {
		gameObject.GetComponent<RectTransform> ().sizeDelta = new Vector2 (gameObject.GetComponent<RectTransform> ().sizeDelta.x, -menu.GetComponent<RectTransform> ().sizeDelta.y / 2f - 2.5f);
	}
}
