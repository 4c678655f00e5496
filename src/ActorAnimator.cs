/*
 * Wraps an actor's humanoid Animator. At Awake it maps every body bone to its transform. Each
 * frame it pushes speed and attribute values into animator parameters and reads root-motion
 * weights back out. Animation events become footsteps, positioned sounds and takedown hits, and
 * state-machine callbacks are re-broadcast through the public delegate fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ActorAnimator : ActorComponent
{
    public Animator animator => m_animator ?? (m_animator = GetComponent<Animator>());
    private Animator m_animator;

    /// <summary>
    /// Filled at Awake with one entry per bone; bones the avatar does not map are stored as null.
    /// </summary>
    public Dictionary<HumanBodyBones, Transform> skeleton = new Dictionary<HumanBodyBones, Transform>();

    public Action onAnimatorReset;
    public Action<AnimatorStateInfo> onAnimStateEnter;
    public Action<AnimatorStateInfo> onAnimStateExit;

    public float rootMotionWeight;
    public float rootRotationWeight;

    public Vector3 rootMotionValue;
    public Vector3 rootRotationValue;

    Vector3 rootPosition;
    Vector3 bodyPosition;

    public AnimatorStateInfo currentState => animator.GetCurrentAnimatorStateInfo(0);
    public AnimatorStateInfo nextState => animator.GetNextAnimatorStateInfo(0);

    public Vector3 GetBonePosition(HumanBodyBones bone)
    {
        // Falls back to the actor's own position when the bone entry holds no transform.
        return skeleton[bone]?.position ?? transform.position;
    }

    private void Awake()
    {
        Array bodyBones = Enum.GetValues(typeof(HumanBodyBones));
        for (int i = 0; i < bodyBones.Length - 1; i ++) // Body bones wont include "LastBone"
        {
            skeleton.Add((HumanBodyBones)i, animator.GetBoneTransform((HumanBodyBones)i));
        }
    }

    private void Update()
    {
        float speed = actor.motor.targetSpeed;
        animator.SetFloat("speed", speed);
    }

    void LateUpdate()
    {
        // Weights are read back after Update has pushed speed for this frame.
        rootMotionWeight = animator.GetFloat("_root_motion");
        rootRotationWeight = animator.GetFloat("_root_rotation");

        animator.SetFloat("recoverySpeed", actor.attributes.recoverySpeed);
        animator.SetFloat("attackSpeed", actor.attributes.attackSpeed);

        // Root motion and rotation are reported only once the ragdoll blend reaches 1; any lower
        // blend gives zero.
        rootMotionValue = actor.ragdoll.blend < 1f ? Vector3.zero : animator.velocity;
        rootRotationValue = actor.ragdoll.blend < 1f ? Vector3.zero : animator.angularVelocity;
    }

    public void OnAnimatorStateEnter(AnimatorStateInfo stateInfo)
    {
        onAnimStateEnter?.Invoke(stateInfo);
    }

    public void OnAnimatorStateExit(AnimatorStateInfo stateInfo)
    {
        onAnimStateExit?.Invoke(stateInfo);
    }

    public void OnAnimatorReset()
    {
        onAnimatorReset?.Invoke();
    }

    public void RagdollAfterAnimation()
    {
        actor.ragdoll.ToggleRagdoll(true, true);
    }

    public void Footstep(AnimationEvent e)
    {
        // Events from a clip carrying under half the blend weight are dropped, so during a
        // crossfade only the dominant clip plays footsteps.
        if(e.animatorClipInfo.weight < 0.5f)
        {
            return;
        }

        // An intParameter of 0 means the left foot; any other value means the right foot.
        HumanBodyBones bone = e.intParameter == 0 ? HumanBodyBones.LeftFoot : HumanBodyBones.RightFoot;
        SFXOneShotters.PlayFootstepSFX(skeleton[bone].position);
    }

    public void PlaySound(AnimationEvent e)
    {
        if (e.animatorClipInfo.weight < 0.5f)
        {
            return;
        }

        AudioClip audioClip = (AudioClip)e.objectReferenceParameter;

        if(audioClip == null)
        {
            Debug.LogWarning($"PlaySound() from {e.animatorClipInfo.clip.name} has null sound reference");
            return;
        }

        // Here intParameter is the raw HumanBodyBones index where the sound plays; for example, 0
        // is the hips.
        HumanBodyBones bone = (HumanBodyBones)e.intParameter;
        SFXOneShotters.PlayCustomSFX(audioClip, is3DSound: true, skeleton[bone].position);
    }
    public void AnimatedHit(AnimationEvent animationEvent)
    {
        AnimatorClipInfo clip = animationEvent.animatorClipInfo;
        if (clip.weight < 0.5f)
        {
            return;
        }

        // Without attack data, the hit points straight forward at height 1.
        AttackData attackData = (AttackData)animationEvent.objectReferenceParameter;

        Vector3 hitVector = transform.forward;
        float hitHeight = 1f;

        if (attackData != null)
        {
            // hitVector is authored in local space; TransformVector converts it to world space,
            // including scale.
            hitVector = transform.TransformVector(attackData.hitVector);

            hitHeight = attackData.hitHeight;
        }

        // The hit point is the spot on the motor's bean nearest a point hitHeight above the
        // actor's origin.
        Vector3 bipedCapsuleClosestPoint = actor.motor.bean.ClosestPoint(transform.position + Vector3.up * hitHeight);

        // Damage lands only when the fighter has a takedown victim. It is sent as a parry hit with
        // no reaction and no bone.
        actor.fighter.takedownVictim?.health.ApplyDamage(new DamageData
        {
            attacker = actor,
            amount = actor.fighter.damage,
            direction = hitVector,
            hitBone = null,
            point = bipedCapsuleClosestPoint,
            playReaction = false,
            isParryHit = true,
            attackData = attackData
        });
    }

    private void OnAnimatorIK(int layerIndex)
    {
        // Unity calls this only for layers with IK Pass enabled.
        rootPosition = animator.rootPosition;
        bodyPosition = animator.bodyPosition;
    }
}
