// The scenes the game loads, built as the engine's scene files would lay them out: build index 0 is the
// hangar, 2 the multiplayer lobby, 3 the battle, 4 the sandbox; 1 holds the asset tools that the editor runs. Each builder runs inside the engine's scene load.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Scenes
    {
        public static void Register()
        {
            SceneManager.ClearRegistry();
            Catalog.Clear();
            PlayerPrefab.Clear();
            BattlePrefabs.Clear();
            SceneManager.Register(0, "hangar", Hangar);
            SceneManager.Register(1, "assetTools", ToolsScene.Build);
            SceneManager.Register(2, "multiplayerLobby", Lobby);
            SceneManager.Register(3, "deathmatch", Deathmatch);
            SceneManager.Register(4, "sandbox", SandboxScene.Build);
        }

        static void Hangar() { HangarScene.Build(); }
        static void Lobby() { LobbyScene.Build(); }
        static void Deathmatch() { DeathmatchScene.Build(); }
    }
}
