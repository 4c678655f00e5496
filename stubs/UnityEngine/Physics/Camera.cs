// Stand-in for the Unity engine: Camera (60-degree perspective on the Screen), CullingGroup, BoundingSphere, CullingGroupEvent.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> live = new List<Camera>();
        const float near = 0.3f, far = 1000f;
        static Camera() { EngineHost.OnReset += live.Clear; }

        public float fieldOfView = 60f;

        // The first enabled camera whose GameObject is tagged MainCamera.
        public static Camera main
        {
            get { foreach (var c in live) if (c.CompareTag("MainCamera")) return c; return null; }
        }

        internal override void EngineEnable() => live.Add(this);
        internal override void EngineDisable() => live.Remove(this);

        // Camera space: x right, y up, z forward (the distance along the view).
        Vector3 Local(Vector3 p) => Quaternion.Inverse(transform.rotation) * (p - transform.position);
        float Aspect => (float)Screen.width / Screen.height;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = Local(position);
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(0.5f + 0.5f * l.x / (l.z * tan * Aspect), 0.5f + 0.5f * l.y / (l.z * tan), l.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        // Whether a sphere touches the view frustum (between the near and far planes, inside the four sides).
        internal bool Sees(BoundingSphere s)
        {
            Vector3 l = Local(s.position);
            float r = s.radius, v = fieldOfView * 0.5f * Mathf.Deg2Rad, h = Mathf.Atan(Mathf.Tan(v) * Aspect);
            if (l.z < near - r || l.z > far + r) return false;
            float sv = Mathf.Sin(v) * l.z, cv = Mathf.Cos(v), sh = Mathf.Sin(h) * l.z, ch = Mathf.Cos(h);
            return sv - cv * l.y >= -r && sv + cv * l.y >= -r && sh - ch * l.x >= -r && sh + ch * l.x >= -r;
        }
    }

    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;
        public BoundingSphere(Vector3 pos, float rad) { position = pos; radius = rad; }
    }

    public struct CullingGroupEvent
    {
        internal CullingGroupEvent(bool now) => isVisible = now;
        public bool isVisible { get; }
    }

    // Tests its spheres against the target camera after each LateUpdate and reports visibility changes.
    // Spheres start invisible; without a live target camera the states stay as they are.
    public class CullingGroup
    {
        public delegate void StateChanged(CullingGroupEvent sphere);

        static readonly List<CullingGroup> groups = new List<CullingGroup>();
        static CullingGroup() { EngineLoop.AfterLateUpdate += CullAll; EngineHost.OnReset += groups.Clear; }

        public Camera targetCamera;
        public StateChanged onStateChanged;
        BoundingSphere[] spheres;
        bool[] visible = new bool[0];
        int count;

        public CullingGroup() => groups.Add(this);
        public void Dispose() => groups.Remove(this);

        public void SetBoundingSpheres(BoundingSphere[] array)
        {
            spheres = array;
            visible = new bool[array.Length];
        }

        public void SetBoundingSphereCount(int count) => this.count = count;
        public bool IsVisible(int index) => index < visible.Length && visible[index];

        static void CullAll() { foreach (var g in groups.ToArray()) g.Cull(); }

        void Cull()
        {
            var cam = targetCamera;
            if (spheres == null || cam == null || !cam.isActiveAndEnabled) return;
            for (int i = 0; i < count && i < spheres.Length; i++)
            {
                bool now = cam.Sees(spheres[i]);
                if (now == visible[i]) continue;
                visible[i] = now;
                onStateChanged?.Invoke(new CullingGroupEvent(now));
            }
        }
    }
}
