/// <summary>
/// The public server list as ServerBrowser last fetched it: len entries of address, name
/// ("name[ (In Game)]/version") and match timer in seconds.
/// </summary>
[System.Serializable]
public class servers {
	public int len;
	public string[] IPs = new string[0];
	public string[] names = new string[0];
	public float[] timers = new float[0];
}
