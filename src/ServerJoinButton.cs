/*
 * Holds one listed server's address, version and match state. On click it joins only when the
 * version equals the local one and the match has not started; otherwise it posts a red chat
 * message. For in-game servers it counts the match time down each physics step and shows it as
 * minutes and seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class ServerJoinButton : MonoBehaviour {

    public string ip;
    public string version;
    public bool inGame;
    public float matchTime;

    public Text serverName;
    public Text matchTimeDisplay;

    public void joinServer()
    {
        if(version == DMTeamManager.DMTM.version)
        {
            if (!inGame)
            {
                DMManager.mainMenu.GetComponent<DMManager>().IPTarget = ip;
                DMManager.mainMenu.GetComponent<DMManager>().connect2IP();
            }
            else
            {
                ChatManager.chatManager.AddMessage("You cannot join a match in progress", null, Color.red, FontStyle.Bold, false);
            }
                
        }
        else
        {
            ChatManager.chatManager.AddMessage("Version incompatible. Your version: " + DMTeamManager.DMTM.version + " Server Version: " +version, null, Color.red, FontStyle.Bold, false);
        }
    }

    void FixedUpdate()
    {
        if(inGame)
        {
            matchTime -= Time.fixedDeltaTime;
            // The time is truncated and held within 0 to 2000 seconds, so 125.7 shows as "2:05"
            // and a negative time shows as "0:00".
            int matchTimeClamp = Mathf.Clamp((int)matchTime, 0, 2000);
            matchTimeDisplay.text = (matchTimeClamp / 60).ToString("D") + ":" + (matchTimeClamp % 60).ToString("D2");
        }
    }
}
