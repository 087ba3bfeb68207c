/*
 * Serializable data for one quest: its name, current stage and per-stage values, completion flags
 * and descriptions.
 */
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Quest {
    public QuestMenu questMenu;
    public string questName;
    public int currentStage;
    public int[] stages;
    public bool[] stageComplete;
    public string[] stageDescription;

}
