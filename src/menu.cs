/*
 * Drives the main menu panel. At start it loads the alias and the graphics and look preferences,
 * and its setters write toggle changes back to PlayerPrefs. It also slides the part and options
 * panels in and out and shows an undo timeline. The timeline has one mark per undo entry plus one
 * for the current state, laid out by activeUndoMenu, scrolled by ifSliding and destroyed by
 * deactivateUndoMenu. Picking a mark calls rollback, which steps the garage's undo or redo history
 * toward it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System.Linq;
using UnityEngine.EventSystems;

public class menu : MonoBehaviour {

	public bool undoMenuOn;
	public GameObject frame;
	public GameObject ground;
	int rollbackVal;
	public GameObject mainScript;
	public GameObject undoSlider;
	Slider theSlider;
	float sliderMod;
    public GameObject playerAliasField;

    public GameObject SSAOToggle;
    public GameObject AAToggle;

	public GameObject partsMenu;
	public GameObject optMenu;
	public GameObject optButton;
	public GameObject clericalButtons;
    public Toggle invertToggle;
    public Toggle shellsToggle;

    private Canvas canv;

	List<GameObject> buttonList = new List<GameObject>();

	void Start () {
        
        toggleMenus(false);
		// With Steam running, the persona name becomes the alias and the field is locked. One
		// specific persona name is swapped for a fixed alias.
		if (SteamManager.Initialized) 
		{
			var name = Steamworks.SteamFriends.GetPersonaName();
			if(name == "Sample Studio"){
				name = "Sky_Pilot";
			}
			PlayerPrefs.SetString("playerAlias", name);
            playerAliasField.GetComponent<InputField>().text = name;
            playerAliasField.GetComponent<InputField>().interactable = false;
            Destroy(playerAliasField.GetComponent<ScaleOnMouseover>());
                
                
		}
		else
		{
			Debug.Log("non steam start");
		}
		// This runs in both cases, so an empty stored alias shows "defaultAlias".
		if (PlayerPrefs.GetString ("playerAlias").Length > 0) {
			playerAliasField.GetComponent<InputField> ().text = (PlayerPrefs.GetString ("playerAlias"));
		} else {
			playerAliasField.GetComponent<InputField> ().text = "defaultAlias";
		}
        
		if (PlayerPrefs.GetInt ("SSAO") == 0) {
			SSAOToggle.GetComponent<Toggle> ().isOn = false;
		} else {
			SSAOToggle.GetComponent<Toggle> ().isOn = true;
			
		}

		if (PlayerPrefs.GetInt ("AA") == 0) {
			AAToggle.GetComponent<Toggle> ().isOn = false;
		} else {
			AAToggle.GetComponent<Toggle> ().isOn = true;

		}

		if (PlayerPrefs.GetInt ("emitShells") == 0) {
			shellsToggle.isOn = false;
		} else {
			shellsToggle.isOn = true;

		}

		// An unset 0 is stored as 1 through setInv, so only a stored -1 turns the toggle on.
		if (PlayerPrefs.GetInt ("invertLook") == 0) {
			setInv (false);
		}
		if (PlayerPrefs.GetInt ("invertLook") == -1) {
			invertToggle.isOn = true;
		} else {
			invertToggle.isOn = false;
		}


	}
	
	public void setAlias(string newAlias){
		PlayerPrefs.SetString ("playerAlias", newAlias);
	}

	public void ifSliding () {
		float offsetDist = gameObject.GetComponentInParent<RectTransform>().rect.width;
		int n = buttonList.Count();
		sliderMod = theSlider.value;
		foreach (GameObject mark in buttonList) {
			// Integer n/2 centres the marks. For 51 marks in a 400 wide parent with the slider at
			// 0.5, the mark with rollback value 0 sits at 250 - 105 = 145.
			mark.GetComponent<RectTransform>().anchoredPosition = new Vector2(10 * (n/2 - mark.GetComponent<rollback>().rollbackVal) - (n*10 - offsetDist + 100f)*sliderMod, 80);
		}
	}

	public void rollback(int rollbackVal){
		// It steps by the difference between target and current value: with an undo value of 2 and
		// a target of 5, actualUndo runs three times. A lower target runs actualRedo instead.
		int undoAmount = mainScript.GetComponent<focus> ().undoVal;
		if (rollbackVal > undoAmount) {
			for (int i = 0; i < rollbackVal - undoAmount; i++) {
				ground.GetComponent<garage> ().actualUndo ();
			}
		} else if (rollbackVal < undoAmount) {
			for (int i = 0; i < undoAmount - rollbackVal; i++) {
				ground.GetComponent<garage> ().actualRedo ();
			}
		}
	}

	public void clearUndoHistory () {
		// Only inactive, non-null cubes in the undo list are destroyed before both lists are
		// emptied.
		foreach (GameObject cube in garage.undoCubes) {
			if (cube != null) {
				if(!cube.activeSelf){
					Destroy (cube);
				}
			}
		}
		garage.undoCubes.Clear();
		garage.undoReason.Clear();
		mainScript.GetComponent<focus> ().undoVal = 0;
		if(GetComponent<menu>().undoMenuOn){
			GetComponent<menu>().toggleUndoMenu();
		}
	}

	public void toggleUndoMenu () {
		undoMenuOn = !undoMenuOn;
		if (undoMenuOn && garage.undoCubes.Count() > 0) {
			activeUndoMenu ();
		} else {
			deactivateUndoMenu ();
		}
	}

    public void setShells(bool state)
    {
        if (state)
        {
            PlayerPrefs.SetInt("emitShells", 1);
        }
        else
        {
            PlayerPrefs.SetInt("emitShells", 0);
        }
    }

    public void setSSOA(bool state)
    {
        if (state)
        {
            PlayerPrefs.SetInt("SSAO", 1);
        }
        else
        {
            PlayerPrefs.SetInt("SSAO", 0);
        }
    }

    public void setAA(bool state)
    {
        if (state)
        {
            PlayerPrefs.SetInt("AA", 1);
        }
        else
        {
            PlayerPrefs.SetInt("AA", 0);
        }
    }

    public void setInv(bool state)
    {
        if (state)
        {
            PlayerPrefs.SetInt("invertLook", -1);
            garage.garageObj.GetComponent<garage>().primaryScript.GetComponent<camera>().invert = -1;
        }
        else
        {
            PlayerPrefs.SetInt("invertLook", 1);
            garage.garageObj.GetComponent<garage>().primaryScript.GetComponent<camera>().invert = 1;
        }

    }

	public void toggleMenus(bool state){
		// Closing also hides the undo timeline and, if it is open, the options panel. The panel
		// closes through its own toggle so the button colour stays in step.
		if(!state){
			undoMenuOn = false;
			deactivateUndoMenu ();
			if(optMenu.activeSelf){
				optButton.GetComponent<hideOptions>().toggleOptMenu();
			}
		}
		partsMenu.GetComponent<partMenuManager>().toggleMenu(state);
		clericalButtons.GetComponent<optionsMenuManager>().toggleMenu(state);
		EventSystem.current.SetSelectedGameObject(null);
	}


	void activeUndoMenu () {
		// cubeCount entries yield cubeCount + 1 marks. The only caller, toggleUndoMenu, opens this
		// only when the count is above 0, so the divisions below never see 0.
		int cubeCount = garage.undoCubes.Count ();
		float offsetDist = (gameObject.GetComponentInParent<RectTransform> ().rect.width)/2f - 50f;
		float markDist = (offsetDist*2)/cubeCount;
		// Marks narrower than 10 switch to fixed 10 wide marks behind a slider. In a 500 wide
		// parent offsetDist is 200, so 40 entries give marks exactly 10 wide, but 80 entries give
		// 5 and turn the slider on.
		if (markDist < 10f) {
			undoSlider.SetActive (true);
			undoSlider.GetComponent<RectTransform> ().sizeDelta = new Vector2 (2f*offsetDist, 20f);
			markDist = 10;
			offsetDist = 5 * cubeCount;
		}
		for (int i = 0; i <= cubeCount; i++) {
			GameObject mark = Instantiate (frame);
			mark.transform.SetParent (gameObject.transform);
			buttonList.Add (mark);
			mark.GetComponent<rollback> ().rollbackVal = cubeCount-i;
			mark.GetComponent<RectTransform> ().sizeDelta = new Vector2 (markDist, 30);
			mark.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-offsetDist + ((float)i / cubeCount) * 2 * offsetDist, 80);
			// The last mark is yellow. Earlier marks read undoReason at the same index, so that
			// list must be at least as long as undoCubes; reasons 9 and 2 are drawn red.
			if (i == cubeCount) {
				mark.GetComponent<Image> ().color = Color.yellow;
			}
			else if (garage.undoReason[i] == 9 || garage.undoReason[i] == 2)
				mark.GetComponent<Image> ().color = Color.red;
		}
		if (undoSlider.activeSelf) {
			theSlider = undoSlider.GetComponent<Slider> ();
			theSlider.value = 0.5f;
			sliderMod = theSlider.value;
			foreach (GameObject mark in buttonList) {
				// The slider starts at its middle, and marks are placed with the same formula as
				// ifSliding, but with 110 in place of 100.
				mark.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (10 * (cubeCount / 2 - mark.GetComponent<rollback> ().rollbackVal) - (10*cubeCount - gameObject.GetComponentInParent<RectTransform> ().rect.width + 110)*sliderMod, 80);
			}
		}
	}

	void deactivateUndoMenu () {
		undoSlider.SetActive (false);
		if (buttonList.Count () > 0) {
			foreach (GameObject point in buttonList) {
				Destroy (point);
			}
		}
		buttonList.Clear ();
	}

}
