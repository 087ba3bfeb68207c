using UnityEngine;

/// <summary>
/// A ship carried along by localPlayer; shipNode is the built ship's root.
/// </summary>
[System.Serializable]
public class bottledShip {
	public GameObject shipNode;
}
