/*
 * Fills a dropdown with the names of the .ship files in the persistent data folder and mirrors the
 * chosen one in a label. When no ship files exist at startup, it loads each bundled default text
 * asset into the hangar and hard-saves it under the asset's name.
 */
using UnityEngine;
using System.IO;
using System.Linq;
using UnityEngine.UI;
using System.Runtime.Serialization.Formatters.Binary;
using System;
using Object = UnityEngine.Object;
using System.Collections.Generic;

public class loadByName : MonoBehaviour {

	public GameObject label;
	List<Dropdown.OptionData> opt;

    public TextAsset[] defaultFiles;

	void Awake(){
		updateDropdown();
        if (opt.Count() > 0)
        {
            label.GetComponent<Text>().text = opt[0].text;
        }
	}

	/// <summary>
	/// Start runs after Awake has filled opt, so this check sees what is already in the folder.
	/// </summary>
	void Start(){
		if (opt.Count() > 0)
        {
            return;
        }

        garage hangar = garage.garageObj.GetComponent<garage>();
        foreach (TextAsset file in defaultFiles)
        {
            saveData2 save = AirshipGenerator.TextToSave(file.bytes);
            label.GetComponent<Text>().text = "//No Ships Found";
            hangar.dismantle();

            AirshipGenerator.FileToHangar(save, hangar);
            hangar.saveName = file.name;

            hangar.hardSave();
        }
	}

	public void updateDropdown(bool saving = false){
		opt = gameObject.GetComponent<Dropdown>().options;
		opt.Clear();
		foreach(string f in (new List<string>(Directory.GetFiles(Application.persistentDataPath, "*.ship")))){
			
			string glorifiedFileName;
			// A path without backslashes keeps the part after its last slash, so
			// ".../ships/Falcon.ship" becomes "Falcon" once the extension is cut.
			if(!f.Contains("\\")){
				glorifiedFileName = f.Substring(f.LastIndexOf("/")+1);
			}else{
				glorifiedFileName = f.Substring(f.IndexOf("\\")+1);
			}
			
			glorifiedFileName = glorifiedFileName.Remove(glorifiedFileName.LastIndexOf("."));
			Dropdown.OptionData opp = new Dropdown.OptionData();
			opp.text = glorifiedFileName;
			opt.Add(opp);
		}
		if(saving){
			// Selects the option whose text equals the hangar's current save name. FindIndex gives
			// -1 when none match.
			gameObject.GetComponent<Dropdown>().value = opt.FindIndex(o => o.text == garage.garageObj.GetComponent<garage>().saveName);
			updateLabel();
		}
	}

	public void updateLabel(){
		if (opt.Count() > 0) {
			label.GetComponent<Text>().text = (opt [gameObject.GetComponent<Dropdown>().value].text);
		}

	}


}
