/*
 * Scales a UI element to 110% of its starting scale while hovered and restores it on exit or
 * press. Hover and click sounds play unless they are already playing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScaleOnMouseover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler {
	public bool toggleFix;
	private RectTransform rect;
	private Vector3 startScale;
	// Use this for initialization
	void Start() {
		rect = GetComponent<RectTransform>();
		// The captured scale is the base for every change, so repeated hovers never compound.
		startScale = rect.localScale;
	}



	public void OnPointerEnter(PointerEventData eventData) {
		if(!UIAudiomanager.UIAM.mouseover.isPlaying)
			UIAudiomanager.UIAM.mouseover.Play();
		rect.localScale = 1.1f * startScale;
	}

	public void OnPointerExit(PointerEventData eventData) {
		rect.localScale = startScale;
	}

	public void OnPointerDown(PointerEventData eventData) {
		if(!UIAudiomanager.UIAM.click.isPlaying)
			UIAudiomanager.UIAM.click.Play();
		rect.localScale = startScale;
		if(toggleFix) {
			// With toggleFix set, a press flips the parent's Toggle directly.
			transform.parent.GetComponent<Toggle>().isOn ^= true;
		}
	}

}
