using UnityEngine;

public class disable : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        // Start runs once per instance, so later reactivation keeps it visible.
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
