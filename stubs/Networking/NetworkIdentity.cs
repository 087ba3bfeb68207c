// Stand-in for UNET's NetworkInstanceId, NetworkIdentity and NetworkBehaviour (the engine is not available here):
// server and clients share one set of GameObjects, so each object has one netId and one set of flags, seen from
// this process: isServer once the server spawned it, isClient once a client was shown it, isLocalPlayer for the
// player of this process's first connected client, hasAuthority for that client's objects (or the server's).
// OnStartServer/OnStartClient/OnStartLocalPlayer/OnStartAuthority/OnNetworkDestroy are called once per object.
// Nothing is replicated: OnSerialize/OnDeserialize are never called.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.Networking
{
    [Serializable]
    public struct NetworkInstanceId
    {
        readonly uint m_Value;
        public NetworkInstanceId(uint value) { m_Value = value; }
        public uint Value { get { return m_Value; } }
        public bool IsEmpty() { return m_Value == 0; }
        /// <summary>
        /// UNET also defines a Zero id; only Invalid is defined here.
        /// </summary>
        public static NetworkInstanceId Invalid = new NetworkInstanceId(uint.MaxValue);
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) { return a.m_Value == b.m_Value; }
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) { return a.m_Value != b.m_Value; }
        public override bool Equals(object obj) { return obj is NetworkInstanceId o && o.m_Value == m_Value; }
        public override int GetHashCode() { return (int)m_Value; }
        public override string ToString() { return m_Value.ToString(); }
    }

    public sealed class NetworkIdentity : MonoBehaviour
    {
        public bool localPlayerAuthority;

        [NonSerialized] internal NetworkInstanceId m_NetId;
        [NonSerialized] internal bool serverStarted, clientStarted, localPlayer, sceneObject, destroyedOnNetwork;
        [NonSerialized] internal short m_PlayerId = -1;
        [NonSerialized] internal NetworkConnection m_ConnectionToClient, m_ConnectionToServer, m_Owner, pendingOwner;

        public NetworkInstanceId netId { get { return m_NetId; } }
        public bool isServer { get { return serverStarted && NetworkServer.active; } }
        public bool isClient { get { return clientStarted && NetworkClient.active; } }
        public bool isLocalPlayer { get { return localPlayer && m_ConnectionToServer != null && m_ConnectionToServer.isConnected; } }
        /// <summary>
        /// Worked out on every read, whereas UNET keeps a flag that the server's messages set. With
        /// a client owner, it is true only when that owner's other end is this process's first open
        /// client. An object with localPlayerAuthority and a connectionToClient follows
        /// isLocalPlayer. Otherwise it is true where the object is server-started and the server is
        /// active.
        /// </summary>
        public bool hasAuthority
        {
            get
            {
                if (m_Owner != null) return NetworkClient.IsPrimary(m_Owner.peer);
                if (localPlayerAuthority && m_ConnectionToClient != null) return isLocalPlayer;
                return isServer;
            }
        }
        public short playerControllerId { get { return m_PlayerId; } }
        public NetworkConnection connectionToClient { get { return m_ConnectionToClient; } }
        public NetworkConnection connectionToServer { get { return m_ConnectionToServer; } }
        public NetworkConnection clientAuthorityOwner { get { return m_Owner; } }

        public bool AssignClientAuthority(NetworkConnection conn)
        {
            if (!isServer) { Debug.LogError("AssignClientAuthority can only be call on the server for spawned objects."); return false; }
            if (!localPlayerAuthority) { Debug.LogError("AssignClientAuthority can only be used for NetworkIdentity component with LocalPlayerAuthority set."); return false; }
            if (m_Owner != null && conn != m_Owner) { Debug.LogError("AssignClientAuthority for " + gameObject + " already has an owner. Use RemoveClientAuthority() first."); return false; }
            if (conn == null) { Debug.LogError("AssignClientAuthority for " + gameObject + " owner cannot be null. Use RemoveClientAuthority() instead."); return false; }
            if (m_Owner == conn) return true;
            bool had = hasAuthority;
            m_Owner = conn;
            conn.clientOwnedObjects.Add(m_NetId);
            if (!had && hasAuthority) Each(b => b.OnStartAuthority());
            return true;
        }
        public bool RemoveClientAuthority(NetworkConnection conn)
        {
            if (!isServer) { Debug.LogError("RemoveClientAuthority can only be call on the server for spawned objects."); return false; }
            if (m_ConnectionToClient != null) { Debug.LogError("RemoveClientAuthority cannot remove authority for a player object"); return false; }
            if (m_Owner == null) { Debug.LogError("RemoveClientAuthority for " + gameObject + " has no clientAuthority owner."); return false; }
            if (m_Owner != conn) { Debug.LogError("RemoveClientAuthority for " + gameObject + " has different owner."); return false; }
            bool had = hasAuthority;
            m_Owner.clientOwnedObjects.Remove(m_NetId);
            m_Owner = null;
            if (had && !hasAuthority) Each(b => b.OnStopAuthority());
            return true;
        }

        internal void Each(Action<NetworkBehaviour> call)
        {
            foreach (var b in GetComponents<NetworkBehaviour>())
            {
                try { call(b); } catch (Exception e) { Engine.LogException(e); }
            }
        }
        internal void StartServer() { if (serverStarted) return; serverStarted = true; Each(b => b.OnStartServer()); }
        internal void StartClient()
        {
            if (clientStarted || this == null) return;
            clientStarted = true;
            Each(b => b.OnStartClient());
            if (pendingOwner != null) { var c = pendingOwner; pendingOwner = null; SetLocalPlayer(c); }
        }
        internal void SetLocalPlayer(NetworkConnection toServer)
        {
            if (!clientStarted) { pendingOwner = toServer; return; }
            localPlayer = true;
            m_ConnectionToServer = toServer;
            Each(b => { b.OnStartLocalPlayer(); if (localPlayerAuthority) b.OnStartAuthority(); });
        }
        internal void SetNotLocalPlayer() { localPlayer = false; pendingOwner = null; }
        internal void NetworkDestroy()
        {
            if (destroyedOnNetwork) return;
            destroyedOnNetwork = true;
            if (clientStarted) Each(b => b.OnNetworkDestroy());
        }
        internal void ResetState()
        {
            m_NetId = default(NetworkInstanceId);
            serverStarted = clientStarted = localPlayer = sceneObject = destroyedOnNetwork = false;
            m_PlayerId = -1;
            m_ConnectionToClient = m_ConnectionToServer = m_Owner = pendingOwner = null;
        }

        void OnDestroy() { if (!m_NetId.IsEmpty()) NetworkServer.Forget(this); }
    }

    /// <summary>
    /// Only the flags, the connection accessors and the start, stop and destroy callbacks are
    /// imitated here. UNET's NetworkBehaviour also has members such as SetDirtyBit and
    /// GetNetworkSendInterval, which are absent.
    /// </summary>
    [RequireComponent(typeof(NetworkIdentity))]
    public class NetworkBehaviour : MonoBehaviour
    {
        [NonSerialized] NetworkIdentity m_MyView;
        [NonSerialized] bool m_Warned;

        NetworkIdentity myView
        {
            get
            {
                if (m_MyView == null) m_MyView = GetComponent<NetworkIdentity>();
                if (m_MyView == null && !m_Warned) { m_Warned = true; Debug.LogError("There is no NetworkIdentity on " + name + ". Please add one."); }
                return m_MyView;
            }
        }

        public bool isServer { get { var v = myView; return v != null && v.isServer; } }
        public bool isClient { get { var v = myView; return v != null && v.isClient; } }
        public bool isLocalPlayer { get { var v = myView; return v != null && v.isLocalPlayer; } }
        public bool hasAuthority { get { var v = myView; return v != null && v.hasAuthority; } }
        public NetworkInstanceId netId { get { var v = myView; return v == null ? default(NetworkInstanceId) : v.netId; } }
        public NetworkConnection connectionToClient { get { return myView?.connectionToClient; } }
        public NetworkConnection connectionToServer { get { return myView?.connectionToServer; } }
        public short playerControllerId { get { var v = myView; return v == null ? (short)-1 : v.playerControllerId; } }

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnStopAuthority() { }
        public virtual void OnNetworkDestroy() { }
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) { return false; }
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
    }
}
