// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour and ScriptableObject.
using System;
using System.Collections;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject go;
        internal bool lifeAwake, lifeOn;   // Awake ran; OnEnable ran (and OnDisable not since)

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public bool CompareTag(string tag) => go.CompareTag(tag);

        /// <summary>
        /// Unity's Component also offers GetComponents, TryGetComponent and overloads taking a
        /// Type; this stub forwards only these four calls to the GameObject.
        /// </summary>
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);

        // Lifecycle hooks for stand-in components (see the team contract).
        internal virtual bool EngineEnabled => true;
        internal virtual void EngineAwake() { }
        internal virtual void EngineEnable() { }
        internal virtual void EngineDisable() { }
        internal virtual void EngineDestroy() { }
        internal virtual void EngineAfterCopy() { }
    }

    public partial class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set { if (m_enabled == value) return; m_enabled = value; Life.Refresh(this); }
        }
        public bool isActiveAndEnabled => lifeOn;
        internal override bool EngineEnabled => m_enabled;
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal override void EngineAwake() => Life.Send(this, "Awake");
        internal override void EngineEnable() { Life.Enlist(this); Life.Send(this, "OnEnable"); }
        internal override void EngineDisable() { Life.behaviours.Remove(this); Life.Send(this, "OnDisable"); }
        internal override void EngineDestroy() => Life.Send(this, "OnDestroy");

        /// <summary>
        /// Unity also has StartCoroutine(string) and StopCoroutine overloads taking an IEnumerator
        /// or a method name; this stub has only the forms shown here.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(routine);
        public void StopAllCoroutines() => Coroutines.StopAll(this, null);
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var s = (T)Activator.CreateInstance(typeof(T), true);
            s.Created();
            return s;
        }
        internal void Created() { Life.Send(this, "Awake"); Life.Send(this, "OnEnable"); }
    }
}
