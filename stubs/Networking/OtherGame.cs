// Stand-in for other copies of the game running on this machine (their windows and input are not here; with one
// process the world is shared): Serve runs this process's server as another copy's, so this process's own player sees
// it from outside as a client does: in the player's own code (Engine.PlayerCode: its UI events, its client's messages
// and callbacks, coroutines these start) NetworkServer.active and isServer are false, except inside [Command] methods,
// which run on the server (found on the call stack: debug builds, which keep every frame). The served server
// stops when its manager object is destroyed (its objects are gone).
// Join connects a client of another copy: it gets ready, asks for its player and keeps what it receives unread
// (Received lists it). This process's own client has nothing to catch up on: it shares the server's objects.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.StandIn;

namespace UnityEngine.Networking
{
    public static class OtherGame
    {
        internal static bool serving;
        static readonly List<NetworkClient> clients = new List<NetworkClient>();

        public static void Serve(Action host)
        {
            serving = true;
            Engine.KeepPlayerCode = () => !InCommand();
            try { host(); } finally { if (!NetworkServer.s_Active) serving = false; }
        }

        public static NetworkClient Join(string address, int port)
        {
            var c = new NetworkClient(true);
            c.RegisterHandler(MsgType.Connect, m => { Ready(m.conn); m.conn.Send(MsgType.AddPlayer, new AddPlayerMessage()); });
            clients.RemoveAll(x => x.state != NetworkClient.Open && x.state != NetworkClient.Connecting);
            clients.Add(c);
            c.Connect(address, port);
            return c;
        }
        static void Ready(NetworkConnection conn) { conn.isReady = true; conn.Send(MsgType.Ready, new EmptyMessage()); }

        /// <summary>The messages another copy's client (the one whose player is this object) has received, in order.</summary>
        public static List<NetworkMessage> Received(GameObject player)
        {
            var list = new List<NetworkMessage>();
            foreach (var c in clients)
                if (c.connection != null && c.connection.playerControllers.Exists(p => p.gameObject == player))
                    foreach (var m in c.received) list.Add(new NetworkMessage { msgType = m.Key, conn = c.connection, reader = new NetworkReader(m.Value) });
            return list;
        }

        // Their copies loaded the server's new scene: they get ready again.
        internal static void SceneLoaded() { foreach (var c in clients) if (c.state == NetworkClient.Open) Ready(c.connection); }

        // This process's player's own code, where the server is another copy's.
        internal static bool PlayerSide { get { return serving && Engine.PlayerCode && !InCommand(); } }
        internal static void AsPlayer(Action a) { if (serving) Engine.AsPlayer(a); else a(); }

        // A [Command] method runs on the server (there is no code generator to send it there).
        static bool InCommand()
        {
            foreach (var f in new StackTrace(2, false).GetFrames())
            {
                var m = f.GetMethod();
                if (m != null && m.IsDefined(typeof(CommandAttribute), false)) return true;
            }
            return false;
        }

        internal static void Reset() { serving = false; clients.Clear(); Engine.KeepPlayerCode = null; }
    }
}
