/// <summary>
/// Game modes with implicit values, from sand at 0 through escort at 4.
/// </summary>
public static class GameModesData
{
    public enum GameModes
    {
        sand,
        dm,
        multiSand,
        siege,
        escort
    }
}
