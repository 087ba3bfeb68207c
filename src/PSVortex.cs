using UnityEngine;
using UnityEngine.SceneManagement;

public class PSVortex : MonoBehaviour {
    [SerializeField]
    private float speed;
    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {
        // Spins about local Y at speed degrees per second, whatever the frame rate.
        transform.Rotate(new Vector3(0, speed * Time.deltaTime, 0), Space.Self);
    }
}
