/// <summary>
/// Server settings kept in ServerSettings.txt (JSON). gameMode is 1-based; the lists hold addresses
/// without their first 7 characters.
/// </summary>
[System.Serializable]
public class ServerInfo {
	public int gameMode = 1;
	public int map;
	public string[] moderators = new string[0];
	public string[] ipBans = new string[0];
	public string[] admins = new string[0];
}
