/*
 * Builds a grid of selection buttons, one for each part on the focus component whose categories
 * match the filter, sorted by sort name. Each button carries its part's id and, when pressed, sets
 * the focus component's selected index through updateIndex. Changing the filter destroys all the
 * buttons and rebuilds the grid.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;

public class cubeDepot : MonoBehaviour {

	public GameObject mainScript;
	public GameObject selectionButton;
	public GameObject scrollMenu;
	public GameObject[] cubeStatDisps;
	public GameObject scrollPort;
	public float buttonScale;
	public BuildPart.PartCategories filter;

	public Vector2[] positions;

	List<GameObject> buttonList = new List<GameObject>();

	void Start () {
		drawButtons();
	}

	void drawButtons(){
		int c = 0;
		int r = 0;
		int N = 0;

		// Columns are 60 wide within the port width less 25, and the leftover is split evenly on
		// both sides. A width of 395 gives 6 columns and an offset of 5.
		int homRow = (int)((scrollPort.GetComponent<RectTransform>().sizeDelta.x - 25f)/60f);
		int offset = Mathf.RoundToInt((scrollPort.GetComponent<RectTransform>().sizeDelta.x - 25f - homRow*60)/2f);

		List<GameObject> goList = mainScript.GetComponent<focus>().obj.ToList();
		goList = goList.OrderBy(n => n.GetComponent<cubeProps>().sortName).ToList();

		foreach(GameObject g in goList){
			if(g.GetComponent<cubeProps>().sortCatagories.Contains(filter) | filter == BuildPart.PartCategories.all){
				GameObject button = Instantiate(selectionButton);
				button.transform.SetParent(scrollMenu.transform);
				button.GetComponent<cubeSelectorButton>().index = g.GetComponent<hitpoints>().ObjID;
				button.GetComponentInChildren<Text>().text = g.GetComponent<cubeProps>().cubeName;
				button.GetComponent<Button>().image.sprite = g.GetComponent<cubeProps>().invImg;
				// Column c and row r land at (offset + 35 + 60c, -40 - 80r), so with an offset of
				// 5 the first button sits at (40, -40).
				button.GetComponent<RectTransform>().anchoredPosition = new Vector2(offset + 35 + 60 * c, -40f - 80 * r);
				c++;
				if(c >= homRow){
					c = 0;
					r++;
				}
				button.GetComponent<RectTransform>().localScale = Vector3.one * buttonScale;
				buttonList.Add(button);
			}
			N++;
		}
		mainScript.GetComponent<focus>().updateCustomCubeDisplays();
		scrollMenu.GetComponent<RectTransform>().sizeDelta = new Vector2(0, (r + 1)*90);
		scrollMenu.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		c = 0;
		r = 0;
		N = 0;
	}

	public void updateIndex(int index){
		mainScript.GetComponent<focus>().pInd = index;
		mainScript.GetComponent<focus>().updateCustomCubeDisplays();
		mainScript.GetComponent<focus>().drawWand();
		if (index == 16)
		{
			QuestManager.qm.AdvanceQuest(0, 15);
		}
	}

	void clearButtons(){
		foreach(GameObject card in buttonList){
			Destroy(card);
		}
		buttonList = new List<GameObject>();
	}

	public void changeFilter(int newFilterID){
		// The grid is redrawn only when the filter actually changes, so picking the current filter
		// again keeps the existing buttons.
		if((int)filter != newFilterID){
			clearButtons();
			filter = (BuildPart.PartCategories)newFilterID;
			drawButtons();
		}
	}

}
