/*
 * Slides this panel between where it starts and a closed spot shifted horizontally by
 * rightExtent.x minus leftExtent.x. toggleMenu only records the wanted state. Update then moves
 * transitionTime toward closeTime or 0 and places the panel at that fraction of the way from
 * closed to open. moveToOpen and moveToClosed skip the slide and jump straight to an end.
 */
using UnityEngine;

public class optionsMenuManager : MonoBehaviour {

    RectTransform rect;
    public GameObject rightExtent;
    public GameObject leftExtent;

    Vector2 openPosition;
    Vector2 closedPosition;

    public bool desiredState;

    public float closeTime = 0.5f;
    float transitionTime = 0.5f;

    // Use this for initialization
    void Awake () {
        // Starting at closeTime means the panel begins fully open, at its starting position.
        transitionTime = closeTime;
        rect = gameObject.GetComponent<RectTransform>();
        openPosition = new Vector2(rect.localPosition.x, rect.localPosition.y);
        closedPosition = new Vector2(rect.localPosition.x - (leftExtent.GetComponent<RectTransform>().localPosition.x - rightExtent.GetComponent<RectTransform>().localPosition.x), rect.localPosition.y);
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
                // Vector2.Lerp clamps its fraction, so an overshooting last frame still lands on
                // the end point. With closeTime 0.5, a panel 0.25 s into opening is halfway.
                rect.localPosition = Vector2.Lerp(closedPosition, openPosition, transitionTime/closeTime);
            }
        }
        else
        {
            if(transitionTime > 0)
            {
                transitionTime -= Time.deltaTime;
                rect.localPosition = Vector2.Lerp(closedPosition, openPosition, transitionTime / closeTime);
            }
        }
	}
}
