// Stand-in for the Unity engine: GameObject (components, activation, tags, scene, engine messages).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal int sceneHandle;   // meaningful on roots; 0 = no scene (prefab/asset)
        bool m_active = true;

        public Transform transform { get; private set; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";

        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, components.Length > 0 && components[0] == typeof(RectTransform))
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            transform = rect ? new RectTransform() : new Transform();
            transform.go = this;
            components.Add(transform);
            sceneHandle = SceneManager.CreationHandle;
            Life.objects.Add(this);
        }

        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && (transform.parentT is null || transform.parentT.go.activeInHierarchy);
        public Scene scene => new Scene(transform.root.go.sceneHandle);
        /// <summary>
        /// Compares strings only; Unity also reports an error when the tag is not defined in the
        /// tag manager.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (m_active == value) return;
            m_active = value;
            Life.RefreshTree(this);
        }
        internal void SetActiveRaw(bool value) => m_active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) transform = transform.ReplaceWith(new RectTransform());
                return transform;
            }
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.type) == null) AddComponent(r.type);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            return c;
        }
        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            Life.Refresh(c);
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T GetComponentInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.components).OfType<T>().ToArray();
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t is object; t = t.parentT)
                if (includeInactive || t.go.activeInHierarchy)
                    foreach (var c in t.go.components) if (c is T r) return r;
            return default;
        }

        // This object and its descendants, depth first; inactive branches skipped unless includeInactive.
        internal IEnumerable<GameObject> Tree(bool includeInactive = true)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transform.children.ToArray())
                foreach (var g in child.go.Tree(includeInactive)) yield return g;
        }

        // Calls methodName (no parameter, or one taking arg) on each live, enabled MonoBehaviour here.
        internal void SendEngineMessage(string methodName, object arg = null)
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour b && b.lifeOn) Life.Send(b, methodName, arg);
        }
    }
}
