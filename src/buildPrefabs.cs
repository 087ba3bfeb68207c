/*
 * Keeps the first awakened instance as a static holder of prefabs, and later duplicates destroy
 * their whole GameObject.
 */
using UnityEngine;

public class buildPrefabs : MonoBehaviour
{
    public static buildPrefabs bpf;

    public GameObject[] prefabs;

    public void Awake()
    {
        if (bpf == null)
        {
            bpf = this;
        }
        else
            Destroy(gameObject);
    }
}
