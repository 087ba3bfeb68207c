using UnityEngine;

/// <summary>
/// A map of one game mode: its terrain and the players' start point. The mode-specific data is in
/// the subclasses.
/// </summary>
public class MapData : MonoBehaviour
{
    public TerrainData heightmap;
    public Vector3 startSpawn;
}
