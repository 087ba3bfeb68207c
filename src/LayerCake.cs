using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On the terrain object: the cliffs registered by AutoCliff and the object that holds them.
/// </summary>
public class LayerCake : MonoBehaviour
{
    public List<GameObject> Cliffs = new List<GameObject>();
    public Transform cliffContainer;
}
