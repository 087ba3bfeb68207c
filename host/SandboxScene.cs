// The sandbox (build index 4, "sandbox"), entered from the hangar's Sandbox button: the battle scene without maps, so
// GMData runs its sandbox mode (it takes it when no lobby team manager exists), a plain network manager with the
// battle player (one scoreboard slot: position 0), and the menus' multiBattleBegin (back to the hangar without a
// lobby). The scripts start a session only from the lobby, so the scene starts its single-player host itself.
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.StandIn;
using static Host.Build;

namespace Host
{
    public static class SandboxScene
    {
        /// <summary>Starts the host after the scene's own Start calls (GMData's sandbox scoreboard counts no players yet).</summary>
        class SingleHost : MonoBehaviour
        {
            void Start() { NetworkManager.singleton.maxConnections = 1; NetworkManager.singleton.StartHost(); }
        }

        public static void Build()
        {
            DeathmatchScene.Build();
            var gm = GameObject.Find("GMData").GetComponent<GMData>();
            gm.maps = new MapCollection[0];
            Go("Main", null, typeof(menus), typeof(multiBattleBegin));
            var net = Go("network", null, typeof(NetworkManager)).GetComponent<NetworkManager>();
            net.dontDestroyOnLoad = false;
            net.playerPrefab = Engine.BuildAsset(() => Object.Instantiate(PlayerPrefab.Game()));
            net.playerPrefab.GetComponent<commands>().scoreboardPosition = 0;
            net.spawnPrefabs.Add(BattlePrefabs.ShipNode());
            Go("SingleHost", null, typeof(SingleHost));
        }
    }
}
