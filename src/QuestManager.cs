using UnityEngine;

/// <summary>
/// Holds the quests and moves each one through its stages. A stage counts as done once it is
/// complete; the current stage is the first one that is not, and its description is shown.
/// </summary>
public class QuestManager : MonoBehaviour {

	public static QuestManager qm;
	public Quest[] quests;
	public int activeQuest;

	void Awake () {
		qm = this;
	}

	void Start () {
		SetActiveQuest(activeQuest);
	}

	public void SetActiveQuest (int quest) {
		activeQuest = quest;
		for (int i = 0; i < quests.Length; i++) {
			if (quests[i].questMenu != null) {
				quests[i].questMenu.gameObject.SetActive(i == quest);
			}
		}
		ShowStage(quest);
	}

	/// <summary>
	/// Completes the current stage when it is stageId; -1 completes whatever stage is current.
	/// </summary>
	public void AdvanceQuest (int quest, int stageId, bool fromPlayer = true) {
		Quest q = quests[quest];
		if (q.currentStage < q.stages.Length && (stageId == -1 || q.stages[q.currentStage] == stageId)) {
			q.stageComplete[q.currentStage] = true;
			ShowStage(quest);
		}
	}

	public void CompleteStage (int quest, int stageId) {
		SetStage(quest, stageId, true);
	}

	public void UncompleteStage (int quest, int stageId) {
		SetStage(quest, stageId, false);
	}

	void SetStage (int quest, int stageId, bool complete) {
		int i = System.Array.IndexOf(quests[quest].stages, stageId);
		if (i >= 0 && quests[quest].stageComplete[i] != complete) {
			quests[quest].stageComplete[i] = complete;
			ShowStage(quest);
		}
	}

	void ShowStage (int quest) {
		Quest q = quests[quest];
		q.currentStage = System.Array.IndexOf(q.stageComplete, false);
		if (q.currentStage < 0) {
			q.currentStage = q.stages.Length;
		}
		if (q.questMenu != null && q.questMenu.objectiveText != null) {
			q.questMenu.objectiveText.text = q.currentStage < q.stages.Length ? q.stageDescription[q.currentStage] : q.questName + " complete";
		}
	}
}
