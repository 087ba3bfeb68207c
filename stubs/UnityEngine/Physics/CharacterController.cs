// Stand-in for the engine's CharacterController (the engine is not available here): an upright capsule that Move()
// pushes through the scene in small steps, resolving overlaps (slide), climbing stepOffset, kept skinWidth clear.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Moves an upright capsule through the colliders that PhysicsWorld reports near its path,
    /// stepping it along and pushing it out of overlaps, then keeps the resulting flags, grounding
    /// and velocity from each Move call.
    /// </summary>
    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4, CollidedSides = 1, CollidedAbove = 2, CollidedBelow = 4 }

    public class CharacterController : Collider
    {
        public float height = 2f;
        public float radius = 0.5f;
        public Vector3 center;
        public float slopeLimit = 45f;
        public float stepOffset = 0.3f;
        public float skinWidth = 0.08f;
        bool grounded;
        Vector3 lastVelocity;
        CollisionFlags flags;

        public bool isGrounded { get { return grounded; } }
        public Vector3 velocity { get { return lastVelocity; } }
        public CollisionFlags collisionFlags { get { return flags; } }

        // Segment ends relative to transform.position, and the radius, in world units.
        void Capsule(out Vector3 aOff, out Vector3 bOff, out float r)
        {
            Vector3 s = AbsScale(transform);
            r = radius * Mathf.Max(s.x, s.z);
            float half = Mathf.Max(0f, height * s.y * 0.5f - r);
            Vector3 c = transform.TransformPoint(center) - transform.position;
            aOff = c - Vector3.up * half; bOff = c + Vector3.up * half;
        }
        internal override (Vector3, Vector3, float) Key() { return (center, new Vector3(height, radius, 0f), 0f); }
        internal override bool BuildShape(out Shape s)
        {
            Vector3 a, b; float r; Capsule(out a, out b, out r);
            Vector3 p = transform.position;
            s = Shape.Round(p + a, p + b, r);
            return true;
        }

        /// <summary>
        /// The engine calls OnControllerColliderHit on the object's scripts for each contact made
        /// during Move, but this stub sends no such message, so code that relies on that callback
        /// gets nothing here.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 aOff, bOff; float r;
            Capsule(out aOff, out bOff, out r);
            float R = r + skinWidth;
            Vector3 start = transform.position, p = start;
            var region = new Bounds(start + aOff, Vector3.zero);
            region.Encapsulate(start + bOff); region.Encapsulate(start + motion + aOff); region.Encapsulate(start + motion + bOff);
            region.Expand(2f * (R + stepOffset + 0.1f));
            var near = PhysicsWorld.Blockers(this, region);
            var mover = new Mover { aOff = aOff, bOff = bOff, R = R, near = near, cosSlope = Mathf.Cos(slopeLimit * Mathf.Deg2Rad) };

            Vector3 side = new Vector3(motion.x, 0f, motion.z);
            if (grounded && stepOffset > 0f && side.sqrMagnitude > 1e-12f)
            {
                // the engine's three passes: up by the step offset, across, then down again
                float y0 = p.y;
                mover.Sweep(ref p, Vector3.up * (stepOffset + Mathf.Max(0f, motion.y)));
                float rose = p.y - y0;
                mover.Sweep(ref p, side);
                float down = rose - motion.y;
                if (down > 0f) { mover.settle = true; mover.Sweep(ref p, Vector3.down * down); }
            }
            else mover.Sweep(ref p, motion);

            transform.position = p;
            flags = mover.flags;
            grounded = (flags & CollisionFlags.Below) != 0;
            lastVelocity = Time.deltaTime > 0f ? (p - start) / Time.deltaTime : Vector3.zero;
            return flags;
        }

        class Mover
        {
            public Vector3 aOff, bOff;
            public float R, cosSlope;
            public List<Shape> near;
            public CollisionFlags flags;
            public bool settle; // the down pass: whatever is below holds the capsule up, like a downward sweep

            public void Sweep(ref Vector3 p, Vector3 delta)
            {
                int n = Math.Max(1, (int)Math.Ceiling(delta.magnitude / (R * 0.5f)));
                Vector3 step = delta / n;
                for (int i = 0; i < n; i++) { p += step; Resolve(ref p, step); }
            }

            void Flag(Vector3 n)
            {
                if (n.y > 0.1f) flags |= CollisionFlags.Below;
                else if (n.y < -0.1f) flags |= CollisionFlags.Above;
                else flags |= CollisionFlags.Sides;
            }

            void Resolve(ref Vector3 p, Vector3 step)
            {
                for (int iter = 0; iter < 8; iter++)
                {
                    float worst = -1e-5f; Vector3 wn = Vector3.zero;
                    foreach (var s in near)
                    {
                        Vector3 n, c, sp;
                        float d = s.SegmentDistance(p + aOff, p + bOff, out n, out c, out sp) - R;
                        if (d < worst) { worst = d; wn = n; }
                    }
                    if (wn == Vector3.zero) break;
                    Flag(wn);
                    // walkable ground lifts the capsule straight up, so it does not slide down slopes
                    if (wn.y >= cosSlope || (settle && wn.y > 0.05f)) p.y += -worst / wn.y + 1e-5f;
                    else p += wn * (-worst + 1e-5f);
                }
                foreach (var s in near)
                {
                    Vector3 n, c, sp;
                    if (s.SegmentDistance(p + aOff, p + bOff, out n, out c, out sp) - R < 1e-3f && Vector3.Dot(step, n) < 0f) Flag(n);
                }
            }
        }
    }
}
