/*
 * Holds inspector references to a background image and four Text fields; it has no logic.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreboardPlayer : MonoBehaviour {

	public Image bg;
	public Text name, shipDamage, shipRepair, kills;
}
