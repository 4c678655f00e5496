// Stand-in for the Unity engine: layers, physics enums, Collider, CapsuleCollider, SphereCollider, CharacterController.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2 }
    [Flags] public enum CollisionFlags { None = 0, Below = 4 }
    public enum RigidbodyInterpolation { None, Interpolate }

    public struct LayerMask
    {
        // Layer names as a project's tag manager holds them; the host fills the empty slots (EngineHost.SetLayerName).
        internal static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI",
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    // Every collider is a capsule core here: a segment a-b (offsets from the transform's origin in its rotated,
    // scaled frame) swept by a radius. Collider is a Behaviour so that `enabled` runs the engine hooks.
    public abstract class Collider : Behaviour
    {
        public bool isTrigger;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        internal abstract void Core(out Vector3 a, out Vector3 b, out float r);

        internal void World(Vector3 pos, Quaternion rot, out Vector3 a, out Vector3 b, out float r)
        {
            Core(out a, out b, out r);
            a = pos + rot * a;
            b = pos + rot * b;
        }

        internal void World(out Vector3 a, out Vector3 b, out float r) => World(transform.position, transform.rotation, out a, out b, out r);

        internal void Capsule(Vector3 center, float radius, float height, int dir, out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            s = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            r = radius * Mathf.Max(s[(dir + 1) % 3], s[(dir + 2) % 3]);
            Vector3 axis = Vector3.zero;
            axis[dir] = Mathf.Max(0f, height * s[dir] * 0.5f - r);
            Vector3 c = Vector3.Scale(center, s);
            a = c - axis;
            b = c + axis;
        }

        public Vector3 ClosestPoint(Vector3 position)
        {
            World(out var a, out var b, out var r);
            Vector3 c = Physics.OnSegment(a, b, position), d = position - c;
            return d.magnitude <= r ? position : c + d.normalized * r;
        }

        internal override void EngineEnable() => Physics.colliders.Add(this);
        internal override void EngineDisable() => Physics.colliders.Remove(this);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
        internal override void Core(out Vector3 a, out Vector3 b, out float r) => Capsule(center, radius, height, direction, out a, out b, out r);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override void Core(out Vector3 a, out Vector3 b, out float r)
        {
            Capsule(center, 0f, 0f, 1, out a, out b, out r);
            Vector3 s = transform.lossyScale;
            r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }
    }

    // An upright capsule moved by Move: it stops at the ground (y = 0) and is pushed out of other enabled
    // CharacterControllers (unless Physics.IgnoreCollision pairs them); other colliders do not block it.
    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        CollisionFlags last;
        public bool isGrounded => (last & CollisionFlags.Below) != 0;

        internal override void Core(out Vector3 a, out Vector3 b, out float r) => Capsule(center, radius, height, 1, out a, out b, out r);

        public CollisionFlags Move(Vector3 motion)
        {
            if (!isActiveAndEnabled) return CollisionFlags.None;
            Transform t = transform;
            Vector3 p = t.position + motion;
            var flags = CollisionFlags.None;
            foreach (var o in Physics.colliders.ToArray())
            {
                if (o == this || !(o is CharacterController) || o.isTrigger || Physics.Ignored(this, o)) continue;
                if (Physics.ComputePenetration(this, p, t.rotation, o, o.transform.position, o.transform.rotation, out var dir, out var dist))
                {
                    p += dir * dist;
                    if (dir.y > 0.7f) flags |= CollisionFlags.Below;
                }
            }
            World(p, t.rotation, out var a, out var b, out var r);
            float low = Mathf.Min(a.y, b.y) - r;
            if (low <= 1e-4f) { p.y -= low; flags |= CollisionFlags.Below; }
            t.position = p;
            return last = flags;
        }
    }
}
