using UnityEngine;

/// <summary>
/// The maps of one game mode (GMData.maps is indexed by mode, then by map number).
/// </summary>
[System.Serializable]
public class MapCollection
{
    public GameObject[] maps;
}
