/*
 * Records its starting anchored position in the depot's positions array at itemNumber. It can
 * glide to a new position over two seconds.
 */
using UnityEngine;

public class custCube : MonoBehaviour {

	public GameObject depot;
	public int itemNumber;
	bool isLerping;
	float lerpTime;
	RectTransform rect;
	Vector2 desPos;

	void Awake(){
		rect = gameObject.GetComponent<RectTransform>();
		depot.GetComponent<cubeDepot>().positions[itemNumber] = rect.anchoredPosition;
	}

	public void startLerp(Vector2 pos){
		desPos = pos;
		lerpTime = 0;
		isLerping = true;
	}

	void Update(){
		if(isLerping){
			lerpTime += Time.deltaTime;
			// The blend factor grows from 0 to 1 over two seconds, so the element ends exactly on
			// the target.
			rect.anchoredPosition = Vector2.Lerp(rect.anchoredPosition, desPos, lerpTime/2f);
			if(lerpTime >= 2f){
				isLerping = false;
			}
		}
	}
}
