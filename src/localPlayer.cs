/*
 * Keeps one localPlayer across scene loads: each new instance destroys the previous one's object
 * and takes over the static localBottle reference.
 */
using UnityEngine;

public class localPlayer : MonoBehaviour {
    public static localPlayer localBottle;
    public bottledShip savedAirship;
    public saveData2 shipFile;
    public GameObject[] buildParts;

    public string ipTarget;
    public int portTarget;

    // Use this for initialization

    private void Awake() {
        if (localBottle != null) {
            Destroy(localBottle.gameObject);
        }
        DontDestroyOnLoad(gameObject);
        localBottle = this;
    }
}
