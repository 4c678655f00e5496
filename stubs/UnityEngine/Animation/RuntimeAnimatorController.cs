// Stand-in for the Unity engine: RuntimeAnimatorController and the plain controller model the host builds in code.
using System.Collections.Generic;

namespace UnityEngine
{
    // An asset shared by every Animator that plays it (one layer).
    public class RuntimeAnimatorController : Object
    {
        public List<AnimatorState> states = new List<AnimatorState>();
        public string defaultState;                                         // null: the first state
        public Dictionary<string, string> anyStateTransitions = new Dictionary<string, string>(); // trigger -> state
        public Dictionary<string, float> parameters = new Dictionary<string, float>();            // float defaults

        public AnimatorState AddState(string name, AnimationClip clip = null, string tag = null, string next = null)
        {
            var state = new AnimatorState { name = name, clip = clip, tag = tag, next = next };
            states.Add(state);
            return state;
        }

        internal AnimatorState Find(string name)
        {
            foreach (var s in states)
                if (s.name == name)
                    return s;
            Debug.LogWarning($"Animator: state '{name}' could not be found");
            return null;
        }

        internal AnimatorState Default => defaultState != null ? Find(defaultState) : states.Count > 0 ? states[0] : null;
    }

    public class AnimatorState
    {
        public string name;
        public string tag;
        public AnimationClip clip;                 // null: an empty state of 1 s
        public float speed = 1;
        public string speedParameter;              // float parameter that multiplies speed, or null
        public string next;                        // state that follows at the end; null: loop
        public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>(); // copied per Animator
        public Dictionary<string, string> transitions = new Dictionary<string, string>();  // trigger -> state
        public float exitTime;                     // normalized time before which those transitions wait (Has Exit Time)

        public float length => clip != null && clip.length > 0 ? clip.length : 1f;
    }
}
