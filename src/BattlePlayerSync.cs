using UnityEngine;
using UnityEngine.Networking;
using Unity;

/// <summary>
/// A battle player's position relative to the platform it stands on, as message 110 carries it
/// (syncPlayerPos sends it, commands.OnReceivePlayerPosFromServer relays and shows it).
/// </summary>
public class BattlePlayerSync
{
    public struct PlayerState
    {
        public Vector3 relativePosition;
        public GameObject relativePlatform;
        public Quaternion worldRotation;
        public int timeFromClient;
        public int timeFromServer;
    }

    public class PlayerStateMsg : MessageBase
    {
        public GameObject player;
        public PlayerState state;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(player);
            GeneratedNetworkCode._WritePlayerState_BattlePlayerSync(writer, state);
        }

        public override void Deserialize(NetworkReader reader)
        {
            player = reader.ReadGameObject();
            state = GeneratedNetworkCode._ReadPlayerState_BattlePlayerSync(reader);
        }
    }
}
