// Stand-in for the Unity engine: animation clips, events, state/clip/transition info, StateMachineBehaviour and the humanoid enums.
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal, Fixed }

    public enum AvatarTarget { Root }

    // Unity's numbering: the body bones, then the fingers, then UpperChest.
    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        LeftToes, RightToes, LeftEye, RightEye, Jaw,
        LeftThumbProximal, LeftThumbIntermediate, LeftThumbDistal, LeftIndexProximal, LeftIndexIntermediate, LeftIndexDistal,
        LeftMiddleProximal, LeftMiddleIntermediate, LeftMiddleDistal, LeftRingProximal, LeftRingIntermediate, LeftRingDistal,
        LeftLittleProximal, LeftLittleIntermediate, LeftLittleDistal,
        RightThumbProximal, RightThumbIntermediate, RightThumbDistal, RightIndexProximal, RightIndexIntermediate, RightIndexDistal,
        RightMiddleProximal, RightMiddleIntermediate, RightMiddleDistal, RightRingProximal, RightRingIntermediate, RightRingDistal,
        RightLittleProximal, RightLittleIntermediate, RightLittleDistal,
        UpperChest, LastBone
    }

    public struct MatchTargetWeightMask
    {
        public MatchTargetWeightMask(Vector3 positionXYZWeight, float rotationWeight)
        {
            this.positionXYZWeight = positionXYZWeight;
            this.rotationWeight = rotationWeight;
        }

        public Vector3 positionXYZWeight { get; set; }
        public float rotationWeight { get; set; }
    }

    // An asset: the host sets its length (seconds) and events (kept sorted by time).
    public class AnimationClip : Object
    {
        private AnimationEvent[] m_events = new AnimationEvent[0];

        /// <summary>
        /// The clip length is settable here so the host can give it a value; in Unity,
        /// AnimationClip.length is read-only and comes from the clip's curves.
        /// </summary>
        public float length { get; set; }

        public AnimationEvent[] events
        {
            get => m_events;
            set => m_events = (value ?? new AnimationEvent[0]).OrderBy(e => e.time).ToArray();
        }
    }

    public sealed class AnimationEvent
    {
        public string functionName;
        public float time;
        public int intParameter;
        public Object objectReferenceParameter;

        // Filled in on the copy that is sent when the event fires.
        public AnimatorClipInfo animatorClipInfo { get; private set; }

        internal AnimationEvent Fired(AnimatorClipInfo info) => new AnimationEvent
        {
            functionName = functionName, time = time, intParameter = intParameter,
            objectReferenceParameter = objectReferenceParameter, animatorClipInfo = info
        };
    }

    public struct AnimatorClipInfo
    {
        internal AnimatorClipInfo(AnimationClip clip, float weight)
        {
            this.clip = clip;
            this.weight = weight;
        }

        public AnimationClip clip { get; }
        public float weight { get; }
    }

    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(AnimatorState state, float time)
        {
            shortNameHash = Animator.StringToHash(state.name);
            tagHash = Animator.StringToHash(state.tag);
            length = state.length;
            normalizedTime = time / length;
        }

        public int shortNameHash { get; }
        public int tagHash { get; }
        public float length { get; }
        // Integer part: loops completed (looping states); stops at 1 on states that move on.
        public float normalizedTime { get; }

        public bool IsName(string name) => Animator.StringToHash(name) == shortNameHash;
        public bool IsTag(string tag) => Animator.StringToHash(tag) == tagHash;
    }

    // States switch at once here, so no transition is ever in progress: normalizedTime stays 0.
    public struct AnimatorTransitionInfo
    {
        public float normalizedTime { get; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
