// Stand-in for the Unity engine: UnityAction delegates and UnityEvent, UnityEvent<T0>.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        // Listeners wired as a scene would wire them (the inspector's persistent calls): Instantiate
        // copies them (re-bound to the copies) and RemoveAllListeners keeps them.
        [SerializeField] List<UnityAction> persistent = new List<UnityAction>();
        [NonSerialized] List<UnityAction> calls;

        public void AddPersistentListener(UnityAction call) => persistent.Add(call);
        public void AddListener(UnityAction call) => (calls ??= new List<UnityAction>()).Add(call);
        public void RemoveAllListeners() => calls?.Clear();

        public void Invoke()
        {
            foreach (var call in persistent.Concat(calls ?? Enumerable.Empty<UnityAction>()).ToArray()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] List<UnityAction<T0>> calls;

        public void AddListener(UnityAction<T0> call) => (calls ??= new List<UnityAction<T0>>()).Add(call);
        public void RemoveAllListeners() => calls?.Clear();

        public void Invoke(T0 arg0)
        {
            if (calls == null) return;
            foreach (var call in calls.ToArray()) call(arg0);
        }
    }
}
