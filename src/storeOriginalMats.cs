/*
 * Captures the renderer's shared material array once, in Awake.
 */
using UnityEngine;

public class storeOriginalMats : MonoBehaviour
{
    public Material[] OMats;     

	void Awake() {

		OMats = GetComponent<Renderer> ().sharedMaterials;

	}
}
