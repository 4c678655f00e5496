// Stand-in for the Unity engine: Physics (queries, penetration, ignored pairs, the fixed step with triggers).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        internal const float friction = 0.6f, rollingResistance = 0.1f;

        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        internal static readonly List<CharacterJoint> joints = new List<CharacterJoint>();
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static Physics()
        {
            EngineLoop.FixedPhysics += Step;
            EngineHost.OnReset += () => { colliders.Clear(); bodies.Clear(); joints.Clear(); ignored.Clear(); touching.Clear(); };
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = -1) =>
            Overlap(position, position, radius, results, layerMask);

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = -1) =>
            Overlap(point0, point1, radius, results, layerMask);

        static int Overlap(Vector3 p0, Vector3 p1, float radius, Collider[] results, int mask)
        {
            int n = 0;
            foreach (var c in colliders)
            {
                if (n == results.Length) break;
                if ((mask & (1 << c.gameObject.layer)) == 0) continue;
                c.World(out var a, out var b, out var r);
                // Bodies meet only the ground plane y = 0 here, through Ground, and pass through
                // every other collider and each other; Unity collides them with all non-trigger
                // colliders.
                if (SegmentDistance(a, b, p0, p1, out _, out _) <= r + radius) results[n++] = c;
            }
            return n;
        }

        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA,
            Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            colliderA.World(positionA, rotationA, out var a0, out var a1, out var ra);
            colliderB.World(positionB, rotationB, out var b0, out var b1, out var rb);
            float d = SegmentDistance(a0, a1, b0, b1, out var ca, out var cb);
            distance = ra + rb - d;
            if (distance <= 0f) { direction = Vector3.zero; distance = 0f; return false; }
            if (d > 1e-5f) direction = (ca - cb) / d;
            else
            {
                // Cores touch: push A sideways, away from B's middle (along x when they share it).
                Vector3 m = (a0 + a1) - (b0 + b1);
                m.y = 0f;
                direction = m.sqrMagnitude > 1e-8f ? m.normalized : Vector3.right;
            }
            return true;
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) { ignored.Add((collider1, collider2)); ignored.Add((collider2, collider1)); }
            else { ignored.Remove((collider1, collider2)); ignored.Remove((collider2, collider1)); }
        }

        internal static bool Ignored(Collider a, Collider b) => ignored.Contains((a, b));

        internal static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len = ab.sqrMagnitude;
            return len < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }

        // Closest points of two segments and their distance.
        internal static float SegmentDistance(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r), s = 0f, t = 0f;
            const float eps = 1e-10f;
            if (a <= eps && e > eps) t = Mathf.Clamp01(f / e);
            else if (a > eps)
            {
                float c = Vector3.Dot(d1, r);
                if (e <= eps) s = Mathf.Clamp01(-c / a);
                else
                {
                    float b = Vector3.Dot(d1, d2), den = a * e - b * b;
                    s = den > eps ? Mathf.Clamp01((b * f - c * e) / den) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
            return (c1 - c2).magnitude;
        }

        // One fixed step: dynamic bodies (parents before children, so each writes its own world pose and sleeping
        // ones keep theirs), joints and ground contacts solved a few times over, then OnTriggerEnter for pairs that
        // began to overlap.
        static void Step()
        {
            float dt = Time.fixedDeltaTime;
            var dynamic = bodies.Where(b => !b.isKinematic).OrderBy(b => b.Depth()).ToList();
            foreach (var b in dynamic) b.Begin(dt);
            for (int i = 0; i < 4; i++)
            {
                foreach (var j in joints) j.Solve(dt);
                foreach (var b in dynamic) if (b.Simulated) b.Ground();
            }
            foreach (var b in dynamic) b.End(dt);
            Triggers();
        }

        // A pair counts when one of them is a trigger and one moves (a CharacterController or a collider with a
        // Rigidbody); both objects get OnTriggerEnter(the other collider) once, when the overlap starts.
        static void Triggers()
        {
            var all = colliders.ToArray();
            var movers = new bool[all.Length];
            var owners = new Rigidbody[all.Length];
            var cores = new (Vector3 a, Vector3 b, float r)[all.Length];
            for (int i = 0; i < all.Length; i++)
            {
                owners[i] = all[i].attachedRigidbody;
                movers[i] = owners[i] != null || all[i] is CharacterController;
                all[i].World(out cores[i].a, out cores[i].b, out cores[i].r);
            }
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    if (!(all[i].isTrigger || all[j].isTrigger) || !(movers[i] || movers[j])) continue;
                    if ((owners[i] != null && owners[i] == owners[j]) || Ignored(all[i], all[j])) continue;
                    if (SegmentDistance(cores[i].a, cores[i].b, cores[j].a, cores[j].b, out _, out _) <= cores[i].r + cores[j].r)
                        now.Add((all[i], all[j]));
                }
            var before = touching;
            touching = now;
            foreach (var (a, b) in now)
            {
                if (before.Contains((a, b))) continue;
                // Only OnTriggerEnter is sent here; Unity also sends OnTriggerStay while a pair
                // overlaps and OnTriggerExit when it stops.
                if (a.lifeOn && b.lifeOn) a.gameObject.SendEngineMessage("OnTriggerEnter", b);
                if (a.lifeOn && b.lifeOn) b.gameObject.SendEngineMessage("OnTriggerEnter", a);
            }
        }
    }
}
