/*
 * A component whose Start and Update methods are both empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class saveByName : MonoBehaviour {

	void Start () 
	{
	
	}
	
	void Update () 
	{
	
	}
}
