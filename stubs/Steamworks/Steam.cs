// Stand-in for Steamworks.NET's SteamManager and SteamFriends (no Steam client runs here): SteamManager.Initialized is false, so the game never asks Steam; GetPersonaName gives the operating system's user name.
using System;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized { get { return false; } }
}

namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName() { return Environment.UserName; }
    }
}
