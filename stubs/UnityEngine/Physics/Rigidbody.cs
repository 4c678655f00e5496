// Stand-in for the Unity engine: Rigidbody (falls, rests on the ground y = 0, slides with friction, sleeps) and CharacterJoint.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool isKinematic;
        public RigidbodyInterpolation interpolation;

        Vector3 v, w;
        bool asleep;
        float rolling;   // radius of the widest part touching the ground this step
        int calmSteps;

        public Vector3 linearVelocity { get => v; set { v = value; WakeUp(); } }
        public Vector3 angularVelocity { get => w; set { w = value; WakeUp(); } }
        public Vector3 worldCenterOfMass { get { Shape(transform.position, transform.rotation); return transform.position + transform.rotation * com; } }

        // Waking a sleeping body wakes the bodies jointed to it as well.
        public void WakeUp()
        {
            bool was = asleep;
            asleep = false;
            calmSteps = 0;
            if (!was) return;
            foreach (var j in Physics.joints.ToArray())
            {
                if (j.connectedBody == this) j.GetComponent<Rigidbody>()?.WakeUp();
                else if (j.connectedBody != null && j.GetComponent<Rigidbody>() == this) j.connectedBody.WakeUp();
            }
        }
        public void Sleep() { asleep = true; v = w = Vector3.zero; }
        public bool IsSleeping() => asleep;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            v += DeltaV(force, mode);
            WakeUp();
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            Vector3 dv = DeltaV(force, mode), r = position - worldCenterOfMass;
            v += dv;
            w += Vector3.Cross(r, dv) * mass * invI;
            WakeUp();
        }

        // Full force within reach of the explosion falling linearly to 0 at radius, pushing from the explosion
        // centre moved down by upwardsModifier, applied at the body's point nearest to the explosion.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 at = worldCenterOfMass;
            foreach (var c in GetComponentsInChildren<Collider>())
            {
                Vector3 p = c.ClosestPoint(explosionPosition);
                if (c.attachedRigidbody == this && (p - explosionPosition).sqrMagnitude < (at - explosionPosition).sqrMagnitude) at = p;
            }
            float dist = Vector3.Distance(at, explosionPosition);
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float scale = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            Vector3 dir = (at - (explosionPosition + Vector3.down * upwardsModifier)).normalized;
            AddForceAtPosition(dir * explosionForce * scale, at, mode);
        }

        Vector3 DeltaV(Vector3 f, ForceMode mode) => mode switch
        {
            ForceMode.Force => f * Time.fixedDeltaTime / mass,
            ForceMode.Impulse => f / mass,
            _ => f,
        };

        internal override void EngineEnable() => Physics.bodies.Add(this);
        internal override void EngineDisable() => Physics.bodies.Remove(this);

        // ---- one physics step: pose p/q of the transform, centre of mass com (in the body's frame), parts ----
        internal Vector3 p, com;
        internal Quaternion q;
        float invM, invI = 1f;
        readonly List<(Vector3 a, Vector3 b, float r, bool solid)> parts = new List<(Vector3, Vector3, float, bool)>();

        internal bool Simulated => !isKinematic && !asleep;

        internal int Depth() { int d = 0; for (var t = transform.parent; t != null; t = t.parent) d++; return d; }

        // Collects the colliders of this body in its frame; the centre of mass is their mean centre and the
        // inertia that of a solid sphere reaching their farthest end.
        void Shape(Vector3 pos, Quaternion rot)
        {
            parts.Clear();
            Quaternion inv = Quaternion.Inverse(rot);
            Vector3 sum = Vector3.zero;
            foreach (var c in GetComponentsInChildren<Collider>())
            {
                if (!c.lifeOn || c.attachedRigidbody != this) continue;
                c.World(out var a, out var b, out var r);
                parts.Add((inv * (a - pos), inv * (b - pos), r, !c.isTrigger));
                sum += (parts[parts.Count - 1].a + parts[parts.Count - 1].b) * 0.5f;
            }
            com = parts.Count > 0 ? sum / parts.Count : Vector3.zero;
            float reach = 0.05f;
            foreach (var s in parts) reach = Mathf.Max(reach, Mathf.Max((s.a - com).magnitude, (s.b - com).magnitude) + s.r);
            invM = 1f / mass;
            invI = 1f / (0.4f * mass * reach * reach);
        }

        internal Vector3 Center => p + q * com;

        internal void Begin(float dt)
        {
            p = transform.position;
            q = transform.rotation;
            if (asleep) return;
            rolling = 0f;
            Shape(p, q);
            v += Physics.gravity * dt;
            w *= 1f - 0.05f * dt;   // Unity's default angular damping; linear damping defaults to 0
            Shift(v * dt, w * dt);
        }

        void Shift(Vector3 move, Vector3 turn)
        {
            Vector3 c = Center + move;
            q = Quaternion.AngleAxis(turn.magnitude * Mathf.Rad2Deg, turn) * q;
            p = c - q * com;
        }

        internal float K(Vector3 at, Vector3 n) => invM + invI * Vector3.Cross(at - Center, n).sqrMagnitude;

        // Moves the body by a mass-weighted displacement applied at a point (turning it about its centre);
        // with dt > 0 the velocities take the move up as well.
        internal void Displace(Vector3 d, Vector3 at, float dt)
        {
            Vector3 move = d * invM, turn = Vector3.Cross(at - Center, d) * invI;
            Shift(move, turn);
            if (dt > 0f) { v += move / dt; w += turn / dt; }
        }

        void Impulse(Vector3 j, Vector3 at)
        {
            v += j * invM;
            w += Vector3.Cross(at - Center, j) * invI;
        }

        // Keeps the solid parts above the ground: pushes the lowest points up, stops their fall, applies friction.
        internal void Ground()
        {
            foreach (var s in parts)
            {
                if (!s.solid) continue;
                for (int e = 0; e < 2; e++)
                {
                    Vector3 x = p + q * (e == 0 ? s.a : s.b) + Vector3.down * s.r;
                    if (x.y >= 0f) continue;
                    rolling = Mathf.Max(rolling, s.r);
                    Displace(Vector3.up * (-x.y / K(x, Vector3.up)), x, 0f);
                    x.y = 0f;
                    Vector3 vc = v + Vector3.Cross(w, x - Center);
                    if (vc.y >= 0f) continue;
                    float jn = -vc.y / K(x, Vector3.up);
                    Impulse(Vector3.up * jn, x);
                    vc = v + Vector3.Cross(w, x - Center);
                    vc.y = 0f;
                    float slip = vc.magnitude;
                    if (slip < 1e-6f) continue;
                    Vector3 t = vc / slip;
                    Impulse(-t * Mathf.Min(slip / K(x, t), Physics.friction * jn), x);
                }
            }
        }

        internal void End(float dt)
        {
            transform.position = p;
            transform.rotation = q;
            if (asleep) return;
            // Rolling resistance: a torque of coefficient * weight * contact radius, so that rolling parts come to rest.
            w = Vector3.MoveTowards(w, Vector3.zero, invI * Physics.rollingResistance * mass * Physics.gravity.magnitude * rolling * dt);
            if (w.magnitude > 50f) w = w.normalized * 50f;
            float energy = 0.5f * v.sqrMagnitude + 0.5f * w.sqrMagnitude / (invI * mass);
            calmSteps = energy < 0.005f ? calmSteps + 1 : 0;
            if (calmSteps >= 20) Sleep();
        }
    }

    // A ball joint at the body's origin: it keeps that point where it sat on the connected body when the
    // connection was made (no angular limits). Without a connected body it holds nothing.
    public class CharacterJoint : Component
    {
        Rigidbody connected;
        Vector3 offset;

        public Rigidbody connectedBody
        {
            get => connected;
            set
            {
                connected = value;
                if (value != null) offset = Quaternion.Inverse(value.transform.rotation) * (transform.position - value.transform.position);
            }
        }

        internal override void EngineEnable() => Physics.joints.Add(this);
        internal override void EngineDisable() => Physics.joints.Remove(this);

        // Pulls the body's origin and its point on the connected body together; a body that is not simulated
        // this step (kinematic, asleep) holds still.
        internal void Solve(float dt)
        {
            var b = GetComponent<Rigidbody>();
            var a = connected;
            if (b == null || a == null) return;
            bool bMoves = b.Simulated && b.lifeOn, aMoves = a.Simulated && a.lifeOn;
            if (!aMoves && !bMoves) return;
            Vector3 pivot = bMoves ? b.p : b.transform.position;
            Vector3 target = aMoves ? a.p + a.q * offset : a.transform.position + a.transform.rotation * offset;
            Vector3 e = target - pivot;
            float len = e.magnitude;
            if (len < 1e-5f) return;
            Vector3 n = e / len;
            float lambda = len / ((bMoves ? b.K(pivot, n) : 0f) + (aMoves ? a.K(target, n) : 0f));
            if (bMoves) b.Displace(n * lambda, pivot, dt);
            if (aMoves) a.Displace(-n * lambda, target, dt);
        }
    }
}
