/*
 * Holds an unassigned delete button reference and an empty click method.
 */
using UnityEngine;

public class confirmDelete : MonoBehaviour {

	GameObject deleteButton;

	void click(){
	}
}
