/*
 * Extends MapData with an array of 2D capture beacon positions.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DMMapData : MapData {
    public Vector2[] captureBeacons;
}
