/*
 * Holds public references to spawn point objects and a player spawn object, with no logic.
 */
using UnityEngine;

public class spawnManager : MonoBehaviour
{
    public GameObject[] spawnPoints;
    public GameObject playerSpawn;
}
