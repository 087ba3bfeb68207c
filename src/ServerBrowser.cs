using UnityEngine;
using UnityEngine.Networking;
using ServerList;

/// <summary>
/// Talks to the public server list: a public host registers itself and refreshes its entry every
/// refreshInterval seconds; otherwise the list is fetched into servers and the join buttons redrawn.
/// </summary>
public class ServerBrowser : MonoBehaviour {

	public bool							hostPublic;
	public bool							ig;
	public servers					servers = new servers();
	public ServerBrowserUI	serverBrowserUI;
	public float						refreshInterval = 10f;
	private float						refreshTimer;

	void Update() {
		refreshTimer -= Time.deltaTime;
		if(refreshTimer < 0) {
			refreshTimer = refreshInterval;
			if(NetworkServer.active)
				RegisterServerToList();
			else if(!NetworkClient.active)
				RefreshList();
		}
	}

	public void TogglePublicHost(bool p) {
		hostPublic = p;
	}

	/// <summary>
	/// Name format "alias[ (In Game)]/version" as ServerBrowserUI reads it; the timer is the match time in seconds.
	/// </summary>
	public void RegisterServerToList() {
		if(!hostPublic || !NetworkServer.active)
			return;
		string name = PlayerPrefs.GetString("playerAlias", "defaultAlias") + (ig ? " (In Game)" : string.Empty) + "/" + DMTeamManager.DMTM.version;
		float timer = GMData.GMDataScript != null ? GMData.GMDataScript.matchTime : 0;
		ServerListService.Register(name, DMManager.mainMenu.GetLocalIP(), timer);
	}

	public void RefreshList() {
		ServerEntry[] list = ServerListService.List();
		servers.len = list.Length;
		servers.IPs = new string[list.Length];
		servers.names = new string[list.Length];
		servers.timers = new float[list.Length];
		for(int i = 0; i < list.Length; i++) {
			servers.IPs[i] = list[i].address;
			servers.names[i] = list[i].name;
			servers.timers[i] = list[i].timer;
		}
		if(serverBrowserUI != null)
			serverBrowserUI.RedrawButtons();
	}
}
