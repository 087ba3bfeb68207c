/*
 * Holds a chunk's wall and floor index lists, renderer, world position and decoration objects.
 */
using UnityEngine;
using System.Collections.Generic;

public class CakeChunk : MonoBehaviour {
	public List<List<int>> walls;
	public List<List<int>> floors;
	public Renderer r;
	public Vector3 worldPos;
	public GameObject grass;
	public GameObject trees;
	public GameObject rocks;
	public GameObject clouds;
	private void Start () {
	}
}
