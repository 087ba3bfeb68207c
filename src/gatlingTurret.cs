/*
 * An Activatable with nothing of its own beyond the base class.
 */
using UnityEngine;
using UnityEngine.Networking;

public class GatlingTurret : Activatable
{

}
