/*
 * Rebuilds a scrolling list of join buttons from the server browser's parallel arrays of
 * addresses, names and timers. Each redraw destroys the old buttons and skips entries whose
 * address or name is null or empty. It then stacks one copy of the prototype per kept entry down
 * from the top of the content container and resizes the container to fit them.
 */
using UnityEngine;
using UnityEngine.UI;

public class ServerBrowserUI : MonoBehaviour {

    public GameObject joinButtonProto;
    public ServerBrowser serverBrowser;
    public RectTransform contentContainer;
    private GameObject[] joinButtons = new GameObject[0];

    public void RedrawButtons()
    {
        for (int i = 0; i < joinButtons.Length; i++)
        {
            Destroy(joinButtons[i]);
        }
        // The array is sized for every entry, but kept buttons are packed at i - removedItems, so
        // skipped entries leave the last slots unfilled.
        joinButtons = new GameObject[serverBrowser.servers.len];
        float buttonHeight = joinButtonProto.transform.GetComponent<RectTransform>().sizeDelta.y;
        int removedItems = 0;
        int listedItems = 0;
        for(int i = 0; i < serverBrowser.servers.len; i ++)
        {
            listedItems++;
            if (serverBrowser.servers.IPs[i] == null || serverBrowser.servers.IPs[i].Length == 0)
                removedItems++;
            else if (serverBrowser.servers.names[i] == null || serverBrowser.servers.names[i].Length == 0)
                removedItems++;
            else
            {
                joinButtons[i - removedItems] = Instantiate(joinButtonProto);
                joinButtons[i - removedItems].GetComponent<RectTransform>().SetParent(contentContainer, false);
                // The split happens at the first slash only, so "Arena (In Game)/x" gives the
                // label "Arena (In Game)" and the version "x".
                string[] name = serverBrowser.servers.names[i].Split(new char[] { '/' }, 2);
                // This centres the k-th kept button in its slot: with a prototype 30 high, k = 2
                // sits at -75.
                joinButtons[i - removedItems].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -buttonHeight * (i - removedItems) - buttonHeight / 2);
                ServerJoinButton btn = joinButtons[i - removedItems].GetComponent<ServerJoinButton>();
                btn.serverName.text = name[0];
                if (name[0].Contains("(In Game)"))
                    btn.inGame = true;
                else
                    btn.matchTimeDisplay.text = "In Lobby";
                btn.ip = serverBrowser.servers.IPs[i];
                if (name.Length > 1)
                    btn.version = name[1];
                // The reported timer plus 60 seconds seeds the countdown that the button then runs
                // on its own.
                btn.matchTime = serverBrowser.servers.timers[i] + 60;
            }
        }
        contentContainer.sizeDelta = new Vector2(contentContainer.sizeDelta.x, (listedItems - removedItems) * buttonHeight);
    }
}
