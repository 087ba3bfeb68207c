/*
 * Slides the parts panel between its starting spot and a closed spot shifted horizontally by
 * leftExtent.x minus rightExtent.x. Callers set desiredState through toggleMenu, and Update eases
 * transitionTime toward 0 or closeTime, placing the panel at that share of the closed-to-open
 * path. moveToOpen and moveToClosed set both the state and the position at once.
 */
using UnityEngine;

public class partMenuManager : MonoBehaviour {

    RectTransform rect;
    public GameObject rightExtent;
    public GameObject leftExtent;

    Vector2 openPosition;
    Vector2 closedPosition;

    public bool desiredState;

    public float closeTime = 0.25f;
    float transitionTime = 0.25f;

    // Use this for initialization
    void Awake () {
        // Beginning at closeTime leaves the panel open until it is first told to close.
        transitionTime = closeTime;
        rect = gameObject.GetComponent<RectTransform>();
        openPosition = new Vector2(rect.localPosition.x, rect.localPosition.y);
        closedPosition = new Vector2(rect.localPosition.x - (rightExtent.GetComponent<RectTransform>().localPosition.x - leftExtent.GetComponent<RectTransform>().localPosition.x), rect.localPosition.y);
    }

    public void toggleMenu(bool state)
    {
        desiredState = state;
    }
    
    public void moveToOpen()
    {
        desiredState = true;
        transitionTime = closeTime;
        rect.localPosition = openPosition;
    }

    public void moveToClosed()
    {
        desiredState = false;
        transitionTime = 0;
        rect.localPosition = closedPosition;
    }

    // Update is called once per frame
    void Update () {
	    if(desiredState)
        {
            if(transitionTime < closeTime)
            {
                transitionTime += Time.deltaTime;
                rect.localPosition = Vector2.Lerp(closedPosition, openPosition, transitionTime/closeTime);
            }
        }
        else
        {
            if(transitionTime > 0)
            {
                // Assigning a Vector2 to localPosition sets z to 0. With closeTime 0.25, a panel
                // 0.1 s into closing is 60 percent of the way from the closed spot toward open.
                transitionTime -= Time.deltaTime;
                rect.localPosition = Vector2.Lerp(closedPosition, openPosition, transitionTime / closeTime);
            }
        }
	}
}
