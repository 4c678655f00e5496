// Stand-in for the Unity engine: Object (identity, null semantics, Instantiate, Destroy, find).
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }

    public partial class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        string m_name = "";
        internal bool destroyed;

        public string name
        {
            get => this is Component c && c.go is object ? c.go.name : m_name;
            set { if (this is Component c && c.go is object) c.go.name = value; else m_name = value; }
        }

        public override string ToString() => $"{name} ({GetType().FullName})";
        /// <summary>
        /// Compares references only, so a destroyed object equals nothing but itself, and
        /// Equals(null) is false for it; Unity's Equals follows the same rule as ==, where a
        /// destroyed object counts as null.
        /// </summary>
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => id;

        static bool Dead(Object o) => o is null || o.destroyed;
        public static implicit operator bool(Object o) => !Dead(o);
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original) where T : Object => Cloner.Instantiate(original, null, false, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Cloner.Instantiate(original, parent, false, true, position, rotation);

        // Completes at the start of the next frame.
        public static AsyncInstantiateOperation<T> InstantiateAsync<T>(T original, Transform parent, Vector3 position, Quaternion rotation) where T : Object
        {
            var op = new AsyncInstantiateOperation<T>();
            EngineLoop.jobs.Add(() => { op.Result = new[] { Instantiate(original, position, rotation, parent) }; op.Finish(); return true; });
            return op;
        }

        public static void Destroy(Object obj, float t = 0f) { if (obj is object) Life.Schedule(obj, t); }
        public static void DestroyImmediate(Object obj) { if (obj is object) Life.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target) => SceneManager.Keep(target);

        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive = FindObjectsInactive.Exclude) where T : Object
        {
            foreach (var g in Life.objects)
            {
                if (g.destroyed || !g.scene.IsValid() || (findObjectsInactive == FindObjectsInactive.Exclude && !g.activeInHierarchy)) continue;
                if (g is T tg) return tg;
                foreach (var c in g.components) if (c is T t) return t;
            }
            return null;
        }
    }

    public class AsyncInstantiateOperation<T> : AsyncOperation
    {
        public T[] Result { get; internal set; }
    }
}
