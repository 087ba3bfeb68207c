/*
 * Drives a gauge animator's Blend toward pressureReq/pressureMax × 0.75, damped; 50 of 100 gives
 * 0.375, and nothing updates while pressureMax is zero or less.
 */
using UnityEngine;

public class manometer : MonoBehaviour
{
    shipManager ship;

    public Animator controller;
    public float dampTime;
    int blendHash;

    void Start()
    {
        ship = transform.root.GetComponent<shipManager>();
        blendHash = Animator.StringToHash("Blend");
    }

    void Update()
    {
        if (ship.pressureMax > 0)
        {
            controller.SetFloat(blendHash, ((float)ship.pressureReq / (float)ship.pressureMax) * 0.75f, dampTime, Time.deltaTime);
        }
    }
}
