/*
 * A networked behaviour that declares no members of its own.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DMMainMenu : NetworkBehaviour {
}
