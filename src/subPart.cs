/*
 * Holds one public reference to a root part GameObject and has no behaviour.
 */
using UnityEngine;

public class subPart : MonoBehaviour
{
	public GameObject rootPart;
   
}
