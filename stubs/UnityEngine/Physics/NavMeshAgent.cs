// Stand-in for the Unity engine: UnityEngine.AI.NavMeshAgent on straight-line paths over the ground.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    // Steers before each Update: velocity points at the destination at speed (slowing so as not to pass
    // stoppingDistance), nextPosition advances by it, and the transform follows when updatePosition/updateRotation.
    public class NavMeshAgent : Behaviour
    {
        static readonly List<NavMeshAgent> live = new List<NavMeshAgent>();
        static NavMeshAgent() { EngineLoop.BeforeUpdate += StepAll; EngineHost.OnReset += live.Clear; }

        public float speed = 3.5f, stoppingDistance;
        public bool updatePosition = true, updateRotation = true;
        public Vector3 nextPosition;
        Vector3 destination, move;

        public Vector3 velocity => move;
        public bool hasPath { get; private set; }

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled) return false;
            destination = target;
            return hasPath = true;
        }

        public void ResetPath() { hasPath = false; move = Vector3.zero; }

        internal override void EngineEnable() { live.Add(this); nextPosition = transform.position; }
        internal override void EngineDisable() { live.Remove(this); ResetPath(); }

        static void StepAll() { foreach (var a in live.ToArray()) a.Step(Time.deltaTime); }

        void Step(float dt)
        {
            if (hasPath)
            {
                Vector3 d = destination - nextPosition;
                d.y = 0f;
                float dist = d.magnitude, go = dist - stoppingDistance;
                move = go > 0f && dist > 1e-4f ? d / dist * (dt > 0f ? Mathf.Min(speed, go / dt) : speed) : Vector3.zero;
                if (dist <= 1e-4f) hasPath = false;
            }
            nextPosition += move * dt;
            if (updatePosition) transform.position = nextPosition;
            if (updateRotation && move.sqrMagnitude > 1e-6f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(move), 120f * dt);
        }
    }
}
