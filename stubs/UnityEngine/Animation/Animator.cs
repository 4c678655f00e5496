// Stand-in for the Unity engine: Animator, which plays the host-built controller's states (one layer, no blending).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        internal static readonly List<Animator> live = new List<Animator>();
        private static bool hooked;

        // Per-instance play state and parameters; dropped on disable (as Unity resets them), rebuilt on use.
        private sealed class Run
        {
            public AnimatorState state;
            public float time;                     // seconds into the state
            public bool entered;                   // OnStateEnter has been sent for state
            public Dictionary<string, float> floats;
            public readonly HashSet<string> triggers = new HashSet<string>();
            public Match match;
        }

        private sealed class Match
        {
            public Vector3 position, weights;
            public Quaternion rotation;
            public float rotationWeight, start, end;
        }

        private RuntimeAnimatorController m_controller;
        // Per instance, never copied by Instantiate: a copy starts fresh and makes its own behaviour copies.
        [NonSerialized] private Run m_run;
        [NonSerialized] private int version;       // bumped by every switch and reset, to stop a stale update
        [NonSerialized] private bool ticking;
        [NonSerialized] private Dictionary<AnimatorState, StateMachineBehaviour[]> copies;
        // The humanoid bones' local rest pose, taken when the animator first comes alive: blank clips hold them in it.
        [NonSerialized] private List<(Transform bone, Vector3 position, Quaternion rotation)> rest;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_controller;
            set { m_controller = value; ResetRun(); }
        }

        internal string stateName => (m_run?.state ?? m_controller?.Default)?.name;
        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; }

        // No root motion: the animation never moves the root.
        public Vector3 velocity => Vector3.zero;
        public Vector3 angularVelocity => Vector3.zero;
        public Vector3 deltaPosition => Vector3.zero;
        public Quaternion deltaRotation => Quaternion.identity;
        public Vector3 rootPosition => transform.position;
        public Vector3 bodyPosition => (GetBoneTransform(HumanBodyBones.Hips) ?? transform).position;

        private Run R
        {
            get
            {
                if (m_run == null)
                {
                    m_run = new Run();
                    m_run.floats = m_controller != null
                        ? new Dictionary<string, float>(m_controller.parameters) : new Dictionary<string, float>();
                }
                return m_run;
            }
        }

        public static int StringToHash(string name)
        {
            if (string.IsNullOrEmpty(name))
                return 0;
            uint h = 2166136261;                   // FNV-1a
            foreach (char c in name)
                h = (h ^ c) * 16777619;
            return (int)h;
        }

        internal override void EngineEnable()
        {
            if (rest == null)
            {
                rest = new List<(Transform, Vector3, Quaternion)>();
                foreach (HumanBodyBones b in Enum.GetValues(typeof(HumanBodyBones)))
                    if (GetBoneTransform(b) is Transform t)
                        rest.Add((t, t.localPosition, t.localRotation));
            }
            ticking = true;
            live.Add(this);
            if (!hooked)
            {
                hooked = true;
                EngineLoop.Animators += () => TickAll(false);
                EngineLoop.FixedAnimators += () => TickAll(true);
                EngineHost.OnReset += live.Clear;
            }
        }

        internal override void EngineDisable()
        {
            ticking = false;
            live.Remove(this);
            ResetRun();
        }

        private void ResetRun()
        {
            m_run = null;
            version++;
        }

        private static void TickAll(bool fixedStep)
        {
            foreach (var a in live.ToArray())
            {
                if (!a.ticking || a.m_controller == null || (a.updateMode == AnimatorUpdateMode.Fixed) != fixedStep)
                    continue;
                a.Update(Time.deltaTime);
                if (!a.ticking)
                    continue;
                a.gameObject.SendEngineMessage("OnAnimatorMove");
                // OnAnimatorIK goes out on every tick here, while Unity sends it only for layers
                // that have the IK pass turned on.
                a.gameObject.SendEngineMessage("OnAnimatorIK", 0);
            }
        }

        // Advances the current state by deltaTime (seconds, scaled by speed): trigger transitions, clip events,
        // target matching, OnStateUpdate, then the following state at the end. A negative time steps back quietly.
        public void Update(float deltaTime)
        {
            var c = m_controller;
            if (c == null)
                return;
            // No clip curves are sampled: each tick resets the humanoid bones to their rest pose,
            // where Unity would pose them from the playing clip.
            foreach (var (bone, position, rotation) in rest ?? new List<(Transform, Vector3, Quaternion)>())
                bone.SetLocalPositionAndRotation(position, rotation);
            var r = R;
            if (r.state == null)
            {
                var first = c.Default;
                if (first == null)
                    return;
                SwitchTo(first, 0);
                if (r != m_run)
                    return;
            }
            string target = (r.time >= r.state.exitTime * r.state.length ? TakeTrigger(r, r.state.transitions) : null) ?? TakeTrigger(r, c.anyStateTransitions);
            var targetState = target != null ? c.Find(target) : null;
            if (targetState != null)
                SwitchTo(targetState, 0);
            if (r != m_run || r.state == null)
                return;

            int v = version;
            var s = r.state;
            float len = s.length;
            float step = deltaTime * speed * s.speed * (s.speedParameter != null ? GetFloat(s.speedParameter) : 1f);
            float t0 = r.time, t1 = Math.Max(0f, t0 + step);
            bool end = step > 0 && s.next != null && t1 >= len;
            if (end)
                t1 = len;
            r.time = t1;
            if (step > 0)
            {
                ApplyMatch(r, t0 / len, t1 / len);
                FireEvents(s, t0, t1, end, v);
            }
            Send(s, 1, v);
            if (end && version == v)
            {
                var following = c.Find(s.next);
                if (following != null)
                    SwitchTo(following, 0);
            }
        }

        private static string TakeTrigger(Run r, Dictionary<string, string> transitions)
        {
            foreach (var t in transitions)
                if (r.triggers.Remove(t.Key))
                    return t.Value;
            return null;
        }

        // Sends the clip events whose time lies in [t0, t1) (t1 included at a state's end), every loop crossed.
        private void FireEvents(AnimatorState s, float t0, float t1, bool end, int v)
        {
            var clip = s.clip;
            if (clip == null || clip.events.Length == 0)
                return;
            float len = s.length;
            bool loop = s.next == null;
            var info = new AnimatorClipInfo(clip, 1f);
            for (float start = loop ? len * (float)Math.Floor(t0 / len) : 0; start <= t1; start += len)
            {
                foreach (var e in clip.events)
                {
                    float t = start + e.time;
                    if (t < t0 || t > t1 || (t == t1 && !end))
                        continue;
                    gameObject.SendEngineMessage(e.functionName, e.Fired(info));
                    if (version != v)
                        return;
                }
                if (!loop)
                    break;
            }
        }

        // phase: 0 enter, 1 update, 2 exit. Stops when a callback switched or reset the animator.
        private void Send(AnimatorState s, int phase, int v, AnimatorStateInfo? exitInfo = null)
        {
            var info = exitInfo ?? GetCurrentAnimatorStateInfo(0);
            foreach (var b in Behaviours(s))
            {
                if (version != v)
                    return;
                if (phase == 0) b.OnStateEnter(this, info, 0);
                else if (phase == 1) b.OnStateUpdate(this, info, 0);
                else b.OnStateExit(this, info, 0);
            }
        }

        private StateMachineBehaviour[] Behaviours(AnimatorState s)
        {
            copies ??= new Dictionary<AnimatorState, StateMachineBehaviour[]>();
            if (!copies.TryGetValue(s, out var list))
            {
                list = new StateMachineBehaviour[s.behaviours.Count];
                for (int i = 0; i < list.Length; i++)
                    list[i] = Instantiate(s.behaviours[i]);
                copies[s] = list;
            }
            return list;
        }

        // Leaves the current state (OnStateExit sees the new state as current) and enters s at time seconds.
        private void SwitchTo(AnimatorState s, float time)
        {
            var r = R;
            var old = r.state;
            bool wasEntered = r.entered;
            var oldInfo = GetCurrentAnimatorStateInfo(0);
            r.state = s;
            r.time = time;
            r.entered = false;
            r.match = null;
            int v = ++version;
            if (old != null && wasEntered)
                Send(old, 2, v, oldInfo);
            if (version != v)
                return;
            r.entered = true;
            Send(s, 0, v);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            var s = isActiveAndEnabled && m_controller != null ? m_controller.Find(stateName) : null;
            if (s != null)
                SwitchTo(s, float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime * s.length);
        }

        /// <summary>
        /// The layer is ignored, and the state switches at once with no blend over
        /// fixedTransitionDuration; Unity cross-fades over that time.
        /// </summary>
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            var s = isActiveAndEnabled && m_controller != null ? m_controller.Find(stateName) : null;
            if (s != null)
                SwitchTo(s, fixedTimeOffset);
        }

        /// <summary>
        /// Any trigger or float name is accepted, and SetFloat adds an unknown name as a new
        /// parameter; Unity warns that the parameter does not exist and changes nothing.
        /// </summary>
        public void SetTrigger(string name) => R.triggers.Add(name);
        public void ResetTrigger(string name) => R.triggers.Remove(name);
        public void SetFloat(string name, float value) => R.floats[name] = value;
        public float GetFloat(string name) => R.floats.TryGetValue(name, out var f) ? f : 0f;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            m_run?.state != null ? new AnimatorStateInfo(m_run.state, m_run.time) : default;
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => default;

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => m_run?.state?.clip != null
            ? new[] { new AnimatorClipInfo(m_run.state.clip, 1f) } : new AnimatorClipInfo[0];
        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];

        /// <summary>
        /// The bone is found by searching for a descendant named after the enum value; Unity looks
        /// it up through the humanoid avatar's bone mapping instead.
        /// </summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => FindDescendant(transform, humanBoneId.ToString());

        private static Transform FindDescendant(Transform t, string name)
        {
            for (int i = 0; i < t.childCount; i++)
            {
                var child = t.GetChild(i);
                var found = child.name == name ? child : FindDescendant(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        // Moves the root so it reaches the target (by the weights) when the state's normalized time reaches
        // targetNormalizedTime. Ignored while a match is in progress; a state switch ends it.
        public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart,
            MatchTargetWeightMask weightMask, float startNormalizedTime, float targetNormalizedTime = 1f)
        {
            // targetBodyPart is ignored, and the match moves the animator's own transform
            // directly; Unity matches the chosen body part through root motion.
            var r = R;
            if (r.state == null || r.match != null)
                return;
            r.match = new Match
            {
                position = matchPosition, rotation = matchRotation, weights = weightMask.positionXYZWeight,
                rotationWeight = weightMask.rotationWeight, start = startNormalizedTime, end = targetNormalizedTime
            };
        }

        private void ApplyMatch(Run r, float n0, float n1)
        {
            var m = r.match;
            if (m == null || n1 < m.start)
                return;
            float from = Math.Max(n0, m.start);
            float f = n1 >= m.end || m.end <= from ? 1f : (n1 - from) / (m.end - from);
            Vector3 p = transform.position, d = m.position - p;
            transform.position = p + new Vector3(d.x * m.weights.x * f, d.y * m.weights.y * f, d.z * m.weights.z * f);
            transform.rotation = Quaternion.Slerp(transform.rotation, m.rotation, f * m.rotationWeight);
            if (n1 >= m.end)
                r.match = null;
        }
    }
}
