using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The local player's crewmates on its ship, as DMTeamManager hands them out at match start.
/// </summary>
public class playerCrewManager : MonoBehaviour
{
    public List<GameObject> crewMates = new List<GameObject>();
}
