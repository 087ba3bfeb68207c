using UnityEngine;
using UnityEngine.Networking;

public class RaceMapData : MapData{
    /// <summary>
    /// Checkpoints carry a height component, unlike the two-dimensional points of the other modes.
    /// </summary>
    public Vector3[] checkpoints;
}
