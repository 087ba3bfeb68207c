/// <summary>
/// Survives the lobby reload: reHost tells the new lobby to register the server with the list again.
/// </summary>
public static class hostReset {
	public static bool reHost;
}
