/*
 * Extends MapData with a path stored as 2D points.
 */
using UnityEngine;
using UnityEngine.Networking;

public class EscortMapData : MapData{
    public Vector2[] path;
}
