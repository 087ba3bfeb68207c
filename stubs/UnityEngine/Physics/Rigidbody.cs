// Stand-in for the engine's Rigidbody (the engine is not available here): each fixed step integrates forces,
// torques (through the inertia tensor), gravity and drag into velocity and pose; there is no contact solver.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    /// <summary>
    /// Unlike Unity's Rigidbody, this one has no constraints, interpolation or sleeping, so no axis
    /// can be frozen and a resting body keeps being integrated every step.
    /// </summary>
    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public Vector3 velocity;
        public Vector3 angularVelocity; // radians per second, world space
        public bool useGravity = true;
        public bool isKinematic;
        Vector3 com, inertia;
        Quaternion inertiaRot = Quaternion.identity;
        bool comSet, inertiaSet;
        Vector3 dv, dw;                 // velocity changes waiting for the next step
        bool movePending, rotPending;
        Vector3 movePos;
        Quaternion moveRot;
        /// <summary>
        /// This limit is fixed here, while Unity exposes it as the settable maxAngularVelocity
        /// property.
        /// </summary>
        const float maxAngularVelocity = 7f; // the engine's default limit

        public Rigidbody() { PhysicsWorld.Add(this); }

        internal bool Live { get { return !destroyed && go != null && !go.destroyed && go.activeInHierarchy; } }

        // Unless set, both come from the attached colliders (solid boxes of their bounds, weighted by volume).
        public Vector3 centerOfMass
        {
            get { if (comSet) return com; Vector3 c, i; MassFromColliders(out c, out i); return c; }
            set { com = value; comSet = true; }
        }
        public Vector3 inertiaTensor
        {
            get { if (inertiaSet) return inertia; Vector3 c, i; MassFromColliders(out c, out i); return i; }
            set { inertia = value; inertiaSet = true; }
        }
        public Quaternion inertiaTensorRotation
        {
            get { return inertiaRot; }
            set { inertiaRot = value; inertiaSet = true; }
        }
        public Vector3 worldCenterOfMass { get { return transform.position + transform.rotation * centerOfMass; } }

        void MassFromColliders(out Vector3 c, out Vector3 I)
        {
            var boxes = new System.Collections.Generic.List<Piece>();
            float total = 0f;
            Matrix4x4 toLocal = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            foreach (var col in GetComponentsInChildren<Collider>())
            {
                Shape s; Bounds b;
                if (col.isTrigger || col.attachedRigidbody != this || !col.GetShape(out s, out b) || s.kind == ShapeKind.Terrain) continue;
                Vector3 size = b.size;
                float v = Math.Max(size.x * size.y * size.z, 1e-6f);
                boxes.Add(new Piece { center = toLocal.MultiplyPoint3x4(b.center), size = size, volume = v });
                total += v;
            }
            c = Vector3.zero; I = Vector3.zero;
            if (total <= 0f) { I = Vector3.one * mass; return; }
            foreach (var b in boxes) c += b.center * (b.volume / total);
            foreach (var b in boxes)
            {
                float m = mass * b.volume / total;
                Vector3 s = b.size, d = b.center - c;
                I += new Vector3(m / 12f * (s.y * s.y + s.z * s.z) + m * (d.y * d.y + d.z * d.z),
                                 m / 12f * (s.x * s.x + s.z * s.z) + m * (d.x * d.x + d.z * d.z),
                                 m / 12f * (s.x * s.x + s.y * s.y) + m * (d.x * d.x + d.y * d.y));
            }
        }
        struct Piece { public Vector3 center, size; public float volume; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: dv += force * (Time.fixedDeltaTime / mass); break;
                case ForceMode.Acceleration: dv += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: dv += force / mass; break;
                default: dv += force; break;
            }
        }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(force), mode); }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            Vector3 change = torque;
            if (mode == ForceMode.Force || mode == ForceMode.Impulse)
            {
                // world torque -> principal axes -> divided by the inertia -> back to world
                Quaternion r = transform.rotation * inertiaTensorRotation;
                Vector3 l = Quaternion.Inverse(r) * torque, I = inertiaTensor;
                change = r * new Vector3(I.x > 0 ? l.x / I.x : 0f, I.y > 0 ? l.y / I.y : 0f, I.z > 0 ? l.z / I.z : 0f);
            }
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) change *= Time.fixedDeltaTime;
            dw += change;
        }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { AddTorque(transform.TransformDirection(torque), mode); }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        // A radius of 0 reaches everywhere; the force falls off linearly with distance and is applied at the centre of mass.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 c = worldCenterOfMass, from = explosionPosition - Vector3.up * upwardsModifier;
            float dist = Vector3.Distance(c, explosionPosition);
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float scale = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            Vector3 dir = (c - from).sqrMagnitude > 1e-12f ? (c - from).normalized : Vector3.up;
            AddForce(dir * explosionForce * scale, mode);
        }

        // Kinematic bodies reach the target in the next step; dynamic bodies are moved at once.
        public void MovePosition(Vector3 position)
        {
            if (isKinematic) { movePos = position; movePending = true; } else transform.position = position;
        }
        public void MoveRotation(Quaternion rot)
        {
            if (isKinematic) { moveRot = rot; rotPending = true; } else transform.rotation = rot;
        }

        internal void Step(float dt)
        {
            if (isKinematic)
            {
                if (movePending) transform.position = movePos;
                if (rotPending) transform.rotation = moveRot;
                movePending = rotPending = false; dv = dw = Vector3.zero;
                return;
            }
            movePending = rotPending = false;
            velocity += dv; angularVelocity += dw; dv = dw = Vector3.zero;
            if (useGravity) velocity += Physics.gravity * dt;
            velocity *= Math.Max(0f, 1f - drag * dt);
            angularVelocity *= Math.Max(0f, 1f - angularDrag * dt);
            if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;

            Vector3 localCom = centerOfMass;
            Vector3 c = transform.position + transform.rotation * localCom + velocity * dt;
            Quaternion q = transform.rotation;
            float w = angularVelocity.magnitude;
            if (w > 1e-9f) q = (Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * q).normalized;
            transform.rotation = q;
            transform.position = c - q * localCom;
        }
    }
}
