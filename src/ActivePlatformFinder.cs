/*
 * Tracks which object root the local player is standing on and hands it to playercontrol on every
 * physics step. Each FixedUpdate probes a small sphere just below the player. A hit passes the
 * first collider's root to UpdatePlatform, which records where the player entered a new platform.
 * After more than 80 steps in a row with no hit, outside ladder mode, the active platform falls
 * back to the terrain.
 */
using UnityEngine;

public class ActivePlatformFinder : MonoBehaviour
{
    playercontrol pc;
    Collider[] buffer;
    Transform terr;
    int nullPlatCt = 0;

    private void Start()
    {
        pc = GetComponent<playercontrol>();
        GameObject terrain = GameObject.FindGameObjectWithTag("terrain");
        if (terrain != null) { terr = terrain.transform; }
        // Only the local player's copy stays enabled, so remote players never overwrite their own
        // platform state.
        enabled = pc.isLocalPlayer;
    }
    private void FixedUpdate()
    {
        buffer = Physics.OverlapSphere(transform.position + Vector3.down * 0.7f, 0.15f, 524545);
        if (buffer.Length > 0)
        {
            UpdatePlatform();
            nullPlatCt = 0;
        }
        else if(pc.ladderMode == false)
        {
            // The counter only grows outside ladder mode and any hit clears it, so only an
            // unbroken run of misses triggers the fallback.
            nullPlatCt++;
            if(nullPlatCt > 80)
            {
                nullPlatCt = 0;
                pc.activePlatform = terr;
            }
        }
    }

    Transform t;
    private void UpdatePlatform()
    {
        t = buffer[0].transform.root;
        // Roots that carry a playercontrol, meaning other players, are never adopted as a
        // platform.
        if (pc.activePlatform != null && t.gameObject != pc.activePlatform.root.gameObject && t.GetComponent<playercontrol>() == null)
        {
            pc.newPlat = true;
            pc.activeGlobalPlatformPoint = transform.position;
            pc.activeLocalPlatformPoint = t.InverseTransformPoint(transform.position);
            pc.activePlatform = t;
        }
        else if(pc.activePlatform == null)
        {
            pc.newPlat = true;
            pc.activeGlobalPlatformPoint = transform.position;
            pc.activeLocalPlatformPoint = t.InverseTransformPoint(transform.position);
            // Rotation is recorded only when there was no previous platform; a switch between
            // platforms keeps the old rotation fields.
            pc.activeGlobalPlatformRotation = transform.rotation;
            pc.activeLocalPlatformRotation = Quaternion.Inverse(t.rotation) * transform.rotation;
            pc.activePlatform = t;
        }
    }
}
