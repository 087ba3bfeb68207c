/*
 * Extends MapData with enemy spawn positions, rotations and ship TextAssets.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SiegeMapData : MapData{
    public Vector3[] enemySpawns;
    public float[] enemyRotation;
    public TextAsset[] enemyShips;

}
