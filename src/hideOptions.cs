/*
 * Flips the options panel on each call. Showing it tints this button with the open colour; hiding
 * it uses the closed colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class hideOptions : MonoBehaviour {

	public bool hideOptMenu;
	public GameObject optMenu;
    public Color openClr;
    public Color closedClr;

	public void toggleOptMenu(){
		hideOptMenu = !hideOptMenu;
        optMenu.SetActive(!hideOptMenu);
        if (!hideOptMenu)
        {
            gameObject.GetComponent<Image>().color = openClr;
        }
        else
        {
            gameObject.GetComponent<Image>().color = closedClr;
        }
	}

}
