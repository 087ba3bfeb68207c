/*
 * Empty MonoBehaviour that declares no fields, methods or behaviour of its own.
 */
using UnityEngine;

public class FakeManager : MonoBehaviour {
	
}
