using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A mark on the undo timeline; clicking it rolls the build back or forward to its step.
/// </summary>
public class rollback : MonoBehaviour, IPointerClickHandler {

	public int rollbackVal;

	public void OnPointerClick (PointerEventData eventData) {
		GetComponentInParent<menu>().rollback(rollbackVal);
	}
}
