/*
 * Switches an actor between animation and a physics ragdoll and brings it back through a chosen
 * getup animation. While the actor is alive, the ragdoll ends by itself once the first found bone
 * has stayed slow for holdToGetup seconds. Disabling physics tries each getup state, picks the one
 * closest to the fallen pose and then blends the bones from that pose into the animation over
 * blendTime. Damage, death, explosions and plain forces switch the ragdoll on and push the bones.
 * The motor and animator are enabled and disabled in step with it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ELRITRA.Extensions;
using UnityEngine;

public class ActorRagdoll : ActorComponent
{
    /// <summary>
    /// Invoked on every toggle with the new state.
    /// </summary>
    public Action<bool> onRagdollToggled;

    public BodyBone[] bones;
    public bool active;
    public float holdToGetup;
    public float blendTime;
    public float getupTime, dollTime;
    /// <summary>
    /// Progress back to animation, from 0 (ragdoll pose) to 1 (fully animated).
    /// </summary>
    public float blend;

    public Dictionary<HumanBodyBones, BodyBone> skeleton = new Dictionary<HumanBodyBones, BodyBone>();

    /// <summary>
    /// Seconds the first bone has moved slower than 1 unit per second while alive.
    /// </summary>
    private float lowPaceTime;
    private Transform head { get { return actor.anim.skeleton[HumanBodyBones.Head]; } }
    private Transform chest { get { return actor.anim.skeleton[HumanBodyBones.Chest]; } }
    private Transform hips { get { return actor.anim.skeleton[HumanBodyBones.Hips]; } }

    public HumanBodyBones[] ragdollPushList;

    public bool frozen;
    public List<GetupState> getupStates;

    [System.Serializable]
    public class GetupState
    {
        public string stateName;
        public float directionOffset;
        [HideInInspector]
        public float score;
    }

    private void Awake()
    {
        bones = GetComponentsInChildren<BodyBone>();

        for (int i = 0; i < bones.Length; i++)
        {
            bones[i].SaveOrigPose();
        }

        // Maps each humanoid bone id to the BodyBone on the same transform; ids without one are
        // left out of the map.
        foreach (var item in actor.anim.skeleton)
        {
            for (int i = 0; i < bones.Length; i++)
            {
                if (bones[i].transform == item.Value)
                {
                    skeleton.Add(item.Key, bones[i]);
                    break;
                }
            }
        }

        // Starts fully animated in the saved rest pose, with blend at 1.
        DisablePhysics(false);

        actor.anim.onAnimStateEnter += OnAnimStateEnter;
    }

    private void OnDestroy()
    {
        actor.anim.onAnimStateEnter -= OnAnimStateEnter;
    }

    private void OnEnable()
    {
        for (int i = 0; i < bones.Length; i++)
        {
            if (bones[i].joint != null)
            {
                // Reconnects each joint to its stored parent body when the component is
                // re-enabled.
                bones[i].joint.connectedBody = bones[i].parentBody;
                bones[i].body.WakeUp();
            }
        }
    }

    private void OnDisable()
    {
        for (int i = 0; i < bones.Length; i++)
        {
            bones[i].body.Sleep();
        }
    }

    private void Update()
    {
        // The R key toggles the ragdoll, for the player actor only.
        if (Input.GetKeyDown(KeyCode.R) && actor.isPlayer)
        {
            ToggleRagdoll(!active);
        }

        // getupTime drives the blend and only advances while returning to animation.
        if (!active && blend < 1)
        {
            getupTime += Time.deltaTime;
        }
    }

    private void FixedUpdate()
    {

    }

    private void LateUpdate()
    {
        if (actor.health.currentHealth > 0)
        {
            // Any frame at 1 unit per second or faster restarts the count. E.g. with holdToGetup
            // 2, two quiet seconds trigger an animated getup.
            if (lowPaceTime < holdToGetup)
            {
                if (bones[0].body.linearVelocity.magnitude < 1)
                {
                    lowPaceTime += Time.deltaTime;
                }
                else
                {
                    lowPaceTime = 0;
                }
            }
            else
            {
                if (active)
                    ToggleRagdoll(false);
            }
        }
        else
        {
            if (frozen)
            {
                // Once frozen, the flag is cleared as soon as any bone body is awake.
                for (int i = 0; i < bones.Length; i++)
                {
                    if (!bones[i].body.IsSleeping())
                    {
                        frozen = false;
                        break;
                    }
                }
            }
        }

        if (active)
        {
            dollTime += Time.deltaTime;
        }
        else
        {
            if (blend < 1)
            {
                // E.g. blendTime 0.5 and getupTime 0.25 give blend 0.5. The last step may pass 1,
                // and the Lerp and Slerp calls in BodyBone clamp it.
                blend = getupTime / blendTime;
                for (int i = 0; i < bones.Length; i++)
                {
                    bones[i].BlendRagdollAnimation(blend);
                }
            }
        }
    }

    private void OnAnimStateEnter(AnimatorStateInfo stateInfo)
    {
        if (stateInfo.IsTag("getup"))
        {
            // Getup states animate in Normal update mode, all others in Fixed.
            actor.anim.animator.updateMode = AnimatorUpdateMode.Normal;
        }
        else
        {
            actor.anim.animator.updateMode = AnimatorUpdateMode.Fixed;
        }
    }

    public override void OnDamaged(DamageData damage)
    {
        base.OnDamaged(damage);

        if (damage.playReaction && actor.fighter.isPerformingTakedown)
        {
            if (damage.hitBone)
            {
                damage.hitBone.body.AddForceAtPosition(damage.direction * 20, damage.point, ForceMode.VelocityChange);
            }

            for (int i = 0; i < bones.Length; i++)
            {
                float distance = (bones[i].body.worldCenterOfMass - damage.point).magnitude;
                // Falloff: 1 at the hit point, 0 at 10 units or more, e.g. a bone 4 units away
                // gets 0.6 of the hit force.
                float factor = 1f - Mathf.Clamp01((distance / 10));

                bones[i].body.AddForceAtPosition(damage.direction * factor * (damage.attackData?.hitForce ?? 0f), damage.point, ForceMode.Impulse);
            }

            // The forces above go to this actor's bones, while the ragdoll is switched on for the
            // takedown victim.
            actor.fighter.takedownVictim?.ragdoll.ToggleRagdoll(true);
        }
    }

    public override void OnKilled(DamageData damage)
    {
        base.OnKilled(damage);

        // Switched on first so the bodies are non-kinematic when the forces arrive.
        ToggleRagdoll(true);

        Debug.DrawRay(damage.point, damage.direction, Color.red, 5);

        if (damage.hitBone)
        {
            damage.hitBone.body.AddForceAtPosition(damage.direction * 20, damage.point, ForceMode.VelocityChange);
        }

        var forceMul = damage.attackData?.hitForce;
        // The attack's own push list overrides the component's; only bones of the listed types are
        // pushed.
        var pushList = damage.attackData?.ragdollPushList == null ? ragdollPushList : damage.attackData?.ragdollPushList;
        for (int i = 0; i < bones.Length; i++)
        {
            if (pushList != null && pushList.Contains(bones[i].boneType))
            {
                float distance = (bones[i].body.worldCenterOfMass - damage.point).magnitude;
                float factor = 1f - Mathf.Clamp01((distance / 10));

                bones[i].body.AddForceAtPosition(damage.direction * factor * (forceMul ?? 0f), damage.point, ForceMode.Impulse);
            }
        }
    }

    public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
    {
        ToggleRagdoll(true);

        for (int i = 0; i < bones.Length; i++)
        {
            bones[i].body.AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, ForceMode.Impulse);
        }
    }

    public void AddForce(Vector3 force)
    {
        ToggleRagdoll(true);

        for (int i = 0; i < bones.Length; i++)
        {
            bones[i].body.AddForce(force, ForceMode.Impulse);
        }
    }

    public void ToggleRagdoll(bool enable, bool animated = true)
    {
        // Every toggle restarts the stillness and doll timers. With animated false the bones snap
        // to their saved rest pose instead of a getup.
        active = enable;
        frozen = false;
        lowPaceTime = 0;
        dollTime = 0;

        if (enable)
        {
            EnablePhysics();
        }
        else
        {
            DisablePhysics(animated);
        }

        onRagdollToggled?.Invoke(enable);
    }

    private void EnablePhysics()
    {
        for (int i = 0; i < bones.Length; i++)
        {
            bones[i].TogglePhysics(true);
            bones[i].body.interpolation = RigidbodyInterpolation.Interpolate;
        }

        // The animator is off while physics drives the bones, and the controller is off so it does
        // not move the root.
        actor.anim.animator.enabled = false;
        actor.anim.OnAnimatorReset();
        actor.motor.bean.enabled = false;
    }

    private void DisablePhysics(bool animated)
    {
        for (int i = 0; i < bones.Length; i++)
        {
            if (!animated)
                bones[i].RestoreOrigPose();

            bones[i].TogglePhysics(false);
            bones[i].body.interpolation = RigidbodyInterpolation.None;
        }

        // An animated return starts at blend 0; a non-animated one is complete at once.
        blend = animated ? 0 : 1;
        getupTime = animated ? 0 : blendTime;

        actor.anim.animator.enabled = true;

        if (animated)
        {
            // upDirection averages the upper legs' forward axes, and the sign of its y flips
            // forwardDirection. forwardDirection points from the head toward the shoulder
            // midpoint, flattened.
            var upDirection = (skeleton[HumanBodyBones.LeftUpperLeg].transform.forward + skeleton[HumanBodyBones.RightUpperLeg].transform.forward) * 0.5f;
            var forwardDirection = (((skeleton[HumanBodyBones.LeftUpperArm].transform.position + skeleton[HumanBodyBones.RightUpperArm].transform.position) * 0.5f) - head.position).WithY(0).normalized * Mathf.Sign(upDirection.y);
            // Moving the root carries the hips with it, so the hips are put back where the ragdoll
            // left them.
            transform.position = hips.position;
            transform.forward = forwardDirection;

            hips.position = transform.position;

            var getupState = CalculateGetupAnimTarget(upDirection, forwardDirection);

            transform.forward = (Quaternion.Euler(0, getupState.directionOffset, 0) * forwardDirection);

            // The chosen state is stepped forward by blendTime and back again, the same way
            // candidates are sampled.
            actor.anim.animator.Play(getupState.stateName, 0, 0);
            actor.anim.animator.Update(blendTime);
            actor.anim.animator.Update(-blendTime);
        }

        actor.anim.OnAnimatorReset();
        actor.motor.bean.enabled = true;
    }

    /// <summary>
    /// Each candidate is played, advanced by blendTime, scored by the summed per-bone angle to the
    /// last ragdoll pose and rewound. The lowest total wins. Ties go to the earlier entry because
    /// OrderBy is stable, and First throws on an empty list.
    /// </summary>
    private GetupState CalculateGetupAnimTarget(Vector3 up, Vector3 forward)
    {
        for (int i = 0; i < getupStates.Count; i++)
        {
            actor.anim.animator.Play(getupStates[i].stateName, 0, 0);
            actor.anim.animator.Update(blendTime);
            DrawSkeleton(bones[0].transform, i);
            getupStates[i].score = 0;
            for (int b = 0; b < bones.Length; b++)
            {
                getupStates[i].score += bones[b].GetAnimDifference();
            }
            actor.anim.animator.Update(-blendTime);
        }

        return getupStates.OrderBy(x => x.score).First();
    }

    private void DrawSkeleton(Transform bone, int type)
    {
        for (int i = 0; i < bone.childCount; i++)
        {
            var child = bone.GetChild(i);
            // The debug colour cycles through the team colours by candidate index.
            Debug.DrawLine(child.position, bone.position, ColorSchemeManager.scheme.teamColor[type % ColorSchemeManager.scheme.teamColor.Length], 5);
            DrawSkeleton(child, type);
        }
    }

    public override void OnActorPooled()
    {
        base.OnActorPooled();
        // A pooled actor returns to its rest pose without a getup.
        ToggleRagdoll(false, false);
    }

    IEnumerator EnableBean()
    {
        yield return null;
        actor.motor.bean.enabled = true;
    }
}
