using UnityEngine;
using UnityEngine.UI;

public class UI_playerScrap : MonoBehaviour {

	public GameObject scrapBar;
	public GameObject scrapCounter;

	private GameObject localPC;
	private float startWidth;

	public void init() // called from brain or playerInventory (seeded when localplayer is controlling)
	{ 
		this.gameObject.SetActive (true);
		localPC = playercontrol.localPC;
		startWidth = scrapBar.GetComponent<RectTransform> ().sizeDelta.x;
		updateBar ();
	}

	public void updateBar(){
		if (localPC != null) {

			scrapCounter.GetComponent<Text> ().text = localPC.GetComponent<playerInventory> ().scrap.ToString ("0.0");


			Vector2 sizeH = scrapBar.GetComponent<RectTransform> ().sizeDelta;
			float preSizeW = sizeH.x; // turn this into a ratio to use for the left end.
			// 20 scrap fills the bar at its init width; scrap is not clamped, so more than 20
			// draws wider than the start width.
			sizeH.x = startWidth * localPC.GetComponent<playerInventory> ().scrap/20;
			preSizeW -= sizeH.x; // to compensate for bar shrink...
			scrapBar.GetComponent<RectTransform> ().sizeDelta = sizeH;
			// Moves the centre by half the change so the left edge stays put as the bar resizes.
			scrapBar.GetComponent<RectTransform> ().localPosition = new Vector3(scrapBar.GetComponent<RectTransform> ().localPosition.x - preSizeW/2f, scrapBar.GetComponent<RectTransform> ().localPosition.y, 0);
		}
	}
}
