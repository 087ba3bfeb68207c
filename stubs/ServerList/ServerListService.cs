// Stand-in for the public server list service (the online master list that game hosts advertise to and players read; not reachable here): an in-process list, one entry per address, each dropped when not refreshed within TimeOut seconds of engine time.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ServerList
{
    public class ServerEntry
    {
        public string name;
        public string address;
        public float timer;
        public float refreshedAt;
    }

    public static class ServerListService
    {
        public static float TimeOut = 30f;
        static readonly List<ServerEntry> entries = new List<ServerEntry>();

        // Registering an address again refreshes its entry.
        public static void Register(string name, string address, float timer)
        {
            Expire();
            var e = entries.FirstOrDefault(x => x.address == address);
            if (e == null) entries.Add(e = new ServerEntry { address = address });
            e.name = name;
            e.timer = timer;
            e.refreshedAt = Time.realtimeSinceStartup;
        }

        public static ServerEntry[] List()
        {
            Expire();
            return entries.Select(e => new ServerEntry { name = e.name, address = e.address, timer = e.timer, refreshedAt = e.refreshedAt }).ToArray();
        }

        // An entry stamped later than now comes from before the engine clock was restarted.
        static void Expire()
        {
            float now = Time.realtimeSinceStartup;
            entries.RemoveAll(e => now - e.refreshedAt > TimeOut || e.refreshedAt > now);
        }
    }
}
