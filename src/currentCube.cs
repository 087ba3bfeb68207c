/*
 * Replaces the held preview with a copy of the given part that has no colliders. The copy is
 * scaled down and given the source part's local rotation.
 */
using UnityEngine;

public class currentCube : MonoBehaviour
{
    public GameObject subObj;

    public void updateWand(GameObject sentObj,Transform tran)
    {
        Destroy(subObj);
        subObj = Instantiate(sentObj, this.transform);
        subObj.transform.localScale = Vector3.one;
        Destroy(subObj.GetComponent<Collider>());
        // GetComponentsInChildren also returns the root, so every collider on the copy is removed.
        foreach (Collider c in subObj.GetComponentsInChildren<Collider>())
        {
            Destroy(c);
        }
        subObj.transform.localPosition = Vector3.zero;
        subObj.transform.localRotation = Quaternion.identity;
        this.gameObject.transform.localRotation = tran.localRotation;
        // Scales to 0.2 times the source scale times handScale: a scale of 1 with handScale 2
        // gives 0.4.
        this.gameObject.transform.localScale = 0.2f * sentObj.transform.localScale * sentObj.GetComponent<cubeProps>().handScale;
    }
    void Update()
    {
    }
}
