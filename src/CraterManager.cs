/*
 * Stores crater settings and publishes this instance through static cratMan once Start runs.
 */
using UnityEngine;

public class CraterManager : MonoBehaviour {
	public static CraterManager cratMan;
	public LayerCake lc;
	public Color craterColor;
	public AnimationCurve[] craterTypes;
	public AnimationCurve[] craterColors;
	public GameObject[] particles;
	public float minorOffset=.05f;
	private void Start () {
		cratMan = this;
	}
}
