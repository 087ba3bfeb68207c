/*
 * Component holding two public string arrays, statNames and statValues.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PartStatistics : MonoBehaviour {

    public string[] statNames;

    public string[] statValues;

}
