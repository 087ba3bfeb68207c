/*
 * Feeds trigger overlaps into static flags on focus, setting isGhostcubeMColliding when the other
 * collider's root has ghostcubeM and isGhostcubeColliding otherwise.
 */
using UnityEngine;

public class ghostcube : MonoBehaviour
{
    public bool controlled;
    private Vector3 closestPoint;
    public Bounds overallBounds;

    void OnTriggerStay(Collider col)
    {
        if (col.gameObject.transform.root.gameObject.GetComponent<ghostcubeM>() != null)
        {
            focus.isGhostcubeMColliding = true;
        }
        else
        {
            focus.isGhostcubeColliding = true;
        }
    }

    void FixedUpdate()
    {
        // FixedUpdate runs before the physics step's trigger callbacks, so the flag stays true
        // only while an overlap persists; a controlled cube skips this reset.
        if (!controlled)
        {
            focus.isGhostcubeColliding = false;
        }
    }
}
