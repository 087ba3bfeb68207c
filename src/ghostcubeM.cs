/*
 * Holds focus.isGhostcubeMColliding true only in physics steps with an overlap, clearing it before
 * triggers fire.
 */
using UnityEngine;

public class ghostcubeM : MonoBehaviour
{
    void OnTriggerStay(Collider col)
    {
        focus.isGhostcubeMColliding = true;
    }

    void FixedUpdate()
    {
        focus.isGhostcubeMColliding = false;
    }
}
