// Stand-in for the Unity engine: the host's view of the animators (for its [world] lines).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        // Each animator on an active object in a scene, enabled or not (a ragdoll's is off), with its current state.
        public static List<(Animator animator, string state)> AnimatorStates() => Life.objects
            .Where(g => !g.destroyed && g.activeInHierarchy && g.scene.IsValid())
            .SelectMany(g => g.GetComponents<Animator>()).Select(a => (a, a.stateName)).ToList();
    }
}
