using UnityEngine;
using UnityEngine.UI;

public class UI_playerHP : MonoBehaviour {

	public GameObject hpBar;
	public GameObject hpCounter;
	public GameObject[] damageOverlays;
	/// <summary>
	/// Overlay i shows while hp is below overlayThresholds[i]; the array must be at least as long
	/// as damageOverlays.
	/// </summary>
	public int[] overlayThresholds; // so that overlays don't need to be enabled/disabled in real time. should refer to playerInventory:: structurePieces

	private GameObject localPC;
	private float startWidth;

	public void init(){ // called from brain or playerInventory (seeded when localplayer is controlling)
		this.gameObject.SetActive (true);
		localPC = playercontrol.localPC;
		startWidth = hpBar.GetComponent<RectTransform> ().sizeDelta.x;
		updateBar ();
	}

	public void updateBar(){
		if (localPC != null) {

			hpCounter.GetComponent<Text> ().text = localPC.GetComponent<playerHP> ().hp.ToString ("0");


			Vector2 sizeH = hpBar.GetComponent<RectTransform> ().sizeDelta;
			float preSizeW = sizeH.x; // turn this into a ratio to use for the left end.
			// Width is the hp fraction of the width read at init, clamped so overheal or negative
			// hp stays within 0..1.
			sizeH.x = startWidth * Mathf.Clamp01 (localPC.GetComponent<playerHP> ().hp / localPC.GetComponent<playerHP> ().hpMax);
			preSizeW -= sizeH.x; // to compensate for bar shrink... hopefully
			hpBar.GetComponent<RectTransform> ().sizeDelta = sizeH;
			// Shifting by half the lost width keeps the left edge fixed for a centre pivot, e.g.
			// losing 40 moves the centre 20 left.
			hpBar.GetComponent<RectTransform> ().localPosition = new Vector3(hpBar.GetComponent<RectTransform> ().localPosition.x - preSizeW/2f, hpBar.GetComponent<RectTransform> ().localPosition.y, 0);


			// set overlay visibilities based on current hp
			setOverlays(localPC.GetComponent<playerHP>().hp);
		}
	}

	private void setOverlays(float hp){
		for (int i = 0; i < damageOverlays.Length; i++) {
			damageOverlays [i].SetActive (hp < overlayThresholds [i]);
		}
	}
}
