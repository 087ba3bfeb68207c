using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Once the match has started, the local player sends its platform-relative state with message 110
/// every sendInterval seconds; the other machines place their copy of the player from it.
/// </summary>
public class syncPlayerPos : NetworkBehaviour
{
    public bool matchStarted;
    public float sendInterval = 0.1f;

    float timer;
    int lastClientTime = int.MinValue;
    playercontrol pc;

    void Awake()
    {
        pc = GetComponent<playercontrol>();
    }

    void FixedUpdate()
    {
        if (!matchStarted || !isLocalPlayer)
        {
            return;
        }
        timer += Time.fixedDeltaTime;
        if (timer < sendInterval)
        {
            return;
        }
        timer = 0;
        BattlePlayerSync.PlayerStateMsg msg = new BattlePlayerSync.PlayerStateMsg();
        msg.player = gameObject;
        // Only a networked platform (a ship) can be named; otherwise the position is a world one.
        Transform plat = pc.activePlatform != null && pc.activePlatform.GetComponent<NetworkIdentity>() != null ? pc.activePlatform : null;
        msg.state.relativePlatform = plat != null ? plat.gameObject : null;
        msg.state.relativePosition = plat != null ? plat.InverseTransformPoint(transform.position) : transform.position;
        msg.state.worldRotation = transform.rotation;
        msg.state.timeFromClient = NetworkTransport.GetNetworkTimestamp();
        if (isServer)
        {
            msg.state.timeFromServer = msg.state.timeFromClient;
            NetworkServer.SendToAll(110, msg);
        }
        else
        {
            NetworkManager.singleton.client.Send(110, msg);
        }
    }

    /// <summary>
    /// Places this (remote) player from a received state; states older than the last one shown are dropped.
    /// </summary>
    public void ApplyState(BattlePlayerSync.PlayerState state)
    {
        if (state.timeFromClient < lastClientTime)
        {
            return;
        }
        lastClientTime = state.timeFromClient;
        Transform plat = state.relativePlatform != null ? state.relativePlatform.transform : null;
        transform.position = plat != null ? plat.TransformPoint(state.relativePosition) : state.relativePosition;
        transform.rotation = state.worldRotation;
        pc.activePlatform = plat;
        pc.newPlat = true;
    }
}
