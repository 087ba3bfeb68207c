/*
 * A menu component that holds a reference to the objective Text.
 */
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;

public class QuestMenu : MonoBehaviour {

    public Text objectiveText;
}
