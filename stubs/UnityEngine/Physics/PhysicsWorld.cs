// Stand-in for the engine's physics scene (the engine is not available here): keeps the colliders and bodies,
// and each fixed step (Engine.PhysicsStep) integrates the bodies and sends OnTriggerEnter/Stay/Exit from overlaps.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    internal static class PhysicsWorld
    {
        static readonly List<Collider> colliders = new List<Collider>();
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static readonly bool[,] ignored = new bool[32, 32];
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        // Subscribed again whenever a body or collider is made, since Engine.Reset() clears the event.
        static void Hook() { Engine.PhysicsStep -= Step; Engine.PhysicsStep += Step; }
        internal static void Add(Collider c) { colliders.Add(c); Hook(); }
        internal static void Add(Rigidbody r) { bodies.Add(r); Hook(); }

        internal static void IgnoreLayers(int a, int b, bool ignore) { ignored[a, b] = ignored[b, a] = ignore; }
        internal static bool Ignored(int a, int b) { return ignored[a & 31, b & 31]; }

        internal static List<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            var list = new List<Collider>();
            foreach (var c in colliders)
                if (c.Live && (layerMask & (1 << (c.go.layer & 31))) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore && !(c is CharacterController)))
                    list.Add(c);
            return list;
        }

        // Solid colliders a character controller runs into (not its own, not triggers, not ignored layers).
        internal static List<Shape> Blockers(CharacterController cc, Bounds region)
        {
            var list = new List<Shape>();
            foreach (var c in colliders)
            {
                Shape s; Bounds b;
                if (c == (Collider)cc || !c.Live || (c.isTrigger && !(c is CharacterController)) || c.transform.IsChildOf(cc.transform) || Ignored(c.go.layer, cc.go.layer)) continue;
                if (c.GetShape(out s, out b) && Geo.BoxesTouch(b, region)) list.Add(s);
            }
            return list;
        }

        static void Step()
        {
            float dt = Time.fixedDeltaTime;
            bodies.RemoveAll(b => b.destroyed);
            foreach (var b in bodies.ToArray()) if (b.Live) b.Step(dt);
            Triggers();
        }

        static bool IsTrigger(Collider c) { return c.isTrigger && !(c is CharacterController); }
        static bool Moves(Collider c, Rigidbody rb) { return rb != null || c is CharacterController; }

        // As in the engine: a pair counts when one side is a trigger, one side has a Rigidbody (or is a
        // CharacterController), the two are not parts of the same body and their layers collide.
        static void Triggers()
        {
            colliders.RemoveAll(c => c.destroyed);
            var live = new List<(Collider c, Shape s, Bounds b, Rigidbody rb)>();
            foreach (var c in colliders)
            {
                Shape s; Bounds b;
                if (c.Live && c.GetShape(out s, out b)) live.Add((c, s, b, c.attachedRigidbody));
            }
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
            {
                if (!IsTrigger(live[i].c)) continue;
                for (int j = 0; j < live.Count; j++)
                {
                    if (i == j || (IsTrigger(live[j].c) && j < i)) continue;
                    var A = live[i]; var B = live[j];
                    if (!Moves(A.c, A.rb) && !Moves(B.c, B.rb)) continue;
                    if (A.rb != null && A.rb == B.rb) continue;
                    if (Ignored(A.c.go.layer, B.c.go.layer) || !Geo.BoxesTouch(A.b, B.b) || !A.s.Overlaps(B.s)) continue;
                    now.Add(Key(A.c, B.c));
                }
            }
            var old = touching;
            touching = now;
            foreach (var p in now.ToArray())
            {
                if (!old.Contains(p)) Send(p, "OnTriggerEnter");
                Send(p, "OnTriggerStay");
            }
            // pairs whose collider went away (destroyed, disabled, inactive) end silently, as in the engine
            foreach (var p in old)
                if (!now.Contains(p) && p.Item1.Live && p.Item2.Live) Send(p, "OnTriggerExit");
        }

        static (Collider, Collider) Key(Collider a, Collider b) { return a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a); }

        static void Send((Collider, Collider) p, string message)
        {
            Tell(p.Item1, p.Item2, message);
            Tell(p.Item2, p.Item1, message);
        }
        static void Tell(Collider self, Collider other, string message)
        {
            if (!self.Live || !other.Live) return;
            self.go.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.go != self.go && rb.go.activeInHierarchy) rb.go.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }
    }
}
