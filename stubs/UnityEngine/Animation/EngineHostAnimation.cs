// Stand-in for the Unity engine: the host's view of the animators (for its [world] lines).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        // Each live animator with the name of its current state.
        public static List<(Animator animator, string state)> AnimatorStates() => Animator.live.Select(a => (a, a.stateName)).ToList();
    }
}
