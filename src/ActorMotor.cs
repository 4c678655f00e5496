/*
 * Moves an actor's CharacterController by blending a speed-driven forward step with animator root
 * motion, adding its own gravity and a decaying horizontal push. It steers toward the move input.
 * FixedUpdate computes speeds, OnAnimatorMove applies them and LateUpdate decays the push and
 * updates the steer angle. A coroutine can take over the transform to glide it to a target pose.
 * Diving is gated by animator state tags. A static registry tracks pairs of controllers that
 * ignore each other's collisions.
 */
using ELRITRA.Extensions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ActorMotor : ActorComponent
{
    private CharacterController m_bean;
    /// <summary>
    /// Looked up once on first use and cached.
    /// </summary>
    public CharacterController bean { get { return m_bean ?? (m_bean = GetComponent<CharacterController>()); } }

    public float moveSpeed = 4.5f;
    public float rotationSpeed = 180;
    public float gravity = 9.8f;

    public float targetSpeed;
    public Vector3 movement, movementTotal;
    public Vector3 moveInput { get { return actor.input.moveInput; } }
    private float verticalSpeed;
    private float targetSteer;

    public Vector3 punchForce;

    public bool canDive;
    public bool isDiving;

    public bool targetMatching;
    private float matchingTime;
    private Vector3 matchingPoint;
    private Vector3 matchingPointStart;
    private Quaternion matchingRotation;
    private Quaternion matchingRotationStart;

    /// <summary>
    /// Shared by every motor and keyed by the first actor's controller, with the second one as the
    /// value.
    /// </summary>
    public static Dictionary<CharacterController, CharacterController> ignorePairs = new Dictionary<CharacterController, CharacterController>();

    /// <summary>
    /// Requires actor.anim and actor.ragdoll to exist at Awake; OnDestroy removes the same
    /// handlers.
    /// </summary>
    private void Awake()
    {
        actor.anim.onAnimStateEnter += OnAnimStateEnter;
        actor.anim.onAnimStateExit += OnAnimStateExit;

        actor.ragdoll.onRagdollToggled += OnRagdollToggled;
    }

    private void OnDestroy()
    {
        actor.anim.onAnimStateEnter -= OnAnimStateEnter;
        actor.anim.onAnimStateExit -= OnAnimStateExit;

        actor.ragdoll.onRagdollToggled -= OnRagdollToggled;
    }

    private void Update()
    {
        // canDive is cleared at once, so a held dive input starts only one dive until a "main"
        // state or StopDiving sets it again.
        if (!isDiving && canDive && actor.input.dive)
        {
            canDive = false;
            actor.fighter.CancelAttack();
            actor.anim.animator.CrossFadeInFixedTime("dive", 0.1f, 0);
            // Faces the move input when its magnitude is above 0.1, otherwise keeps the current
            // facing.
            transform.rotation = Quaternion.LookRotation(actor.input.moveInput.magnitude > 0.1f ? actor.input.moveInput : transform.forward, Vector3.up);
        }
    }

    private void FixedUpdate()
    {
        if (!bean.enabled)
            return;

        // Grounded, vertical speed relaxes to 0; airborne, it falls toward a cap of -9.8. In both
        // cases it changes by at most gravity per second, e.g. 9.8 * 0.02 = 0.196 per step, so
        // from 0 it takes 50 steps to reach the cap.
        if (bean.isGrounded)
        {
            verticalSpeed = Mathf.MoveTowards(verticalSpeed, 0, Time.deltaTime * gravity);
        }
        else
        {
            verticalSpeed = Mathf.MoveTowards(verticalSpeed, -9.8f, Time.deltaTime * gravity);
        }

        // With full input (magnitude 1) and the default moveSpeed this gives 4.5 units per second.
        targetSpeed = moveInput.magnitude * moveSpeed;
    }

    private void OnAnimatorMove()
    {
        // A rootMotionWeight of 0 uses only the scripted step, e.g. 4.5 * 0.02 = 0.09 units
        // forward; a weight of 1 uses only the animator's deltaPosition.
        movement = Vector3.Lerp(transform.forward * targetSpeed * Time.fixedDeltaTime, actor.anim.animator.deltaPosition, actor.anim.rootMotionWeight);

        // While the ragdoll is still blending back to animation, horizontal motion is dropped, but
        // vertical speed is still applied.
        if (actor.ragdoll.blend < 1)
        {
            movement = Vector3.zero;
        }

        movementTotal = movement + verticalSpeed * Vector3.up * Time.fixedDeltaTime;

        // While target matching runs, the coroutine owns position and rotation, so nothing is
        // applied here.
        if (!targetMatching)
        {
            if (bean.enabled)
                bean.Move(movementTotal + punchForce);

            // The yaw step is targetSteer * rotationSpeed * fixedDeltaTime, applied only while
            // there is move speed. It is slerped toward the animator's deltaRotation by
            // rootRotationWeight.
            transform.rotation *= Quaternion.Slerp(Quaternion.Euler(0, targetSpeed > 0 ? targetSteer * rotationSpeed * Time.fixedDeltaTime : 0, 0), actor.anim.animator.deltaRotation, actor.anim.rootRotationWeight);
        }
    }

    private void LateUpdate()
    {
        // Each frame the push moves 4 * deltaTime of the way to zero, about 6.7% per frame at 60
        // fps.
        punchForce = Vector3.Lerp(punchForce, Vector3.zero, Time.deltaTime * 4);

        if (targetSpeed > 0)
        {
            // The signed yaw from facing to input shrinks as root rotation takes over. It keeps
            // its last value while the actor is standing still.
            targetSteer = Vector3.SignedAngle(transform.forward, actor.input.moveInput, Vector3.up) * (1 - actor.anim.rootRotationWeight);
        }
    }

    /// <summary>
    /// Records the current pose as the start, then the coroutine interpolates to the given pose
    /// over matchingTime seconds.
    /// </summary>
    public void StartTargetMatch(Vector3 point, Quaternion rotation, float matchingTime)
    {
        targetMatching = true;
        this.matchingTime = matchingTime;
        matchingPointStart = transform.position;
        matchingRotationStart = transform.rotation;

        matchingPoint = point;
        matchingRotation = rotation;

        StartCoroutine(ProcessTargetMatching());
    }

    public void StopTargetMatch()
    {
        // Snaps exactly to the target pose, then hands movement back to OnAnimatorMove.
        transform.position = matchingPoint;
        transform.rotation = matchingRotation;

        targetMatching = false;
    }

    private IEnumerator ProcessTargetMatching()
    {
        // A matchingTime of zero or less skips the glide and snaps at once. Otherwise the pose
        // follows elapsed time, e.g. 0.5 s takes about 30 frames at 60 fps, and the final snap
        // covers the rest.
        if (matchingTime > 0)
        {
            for (float normalizeTime = 0; normalizeTime < matchingTime; normalizeTime += Time.deltaTime)
            {
                Debug.DrawLine(matchingPointStart, matchingPoint, Color.green);
                transform.position = Vector3.Lerp(matchingPointStart, matchingPoint, Mathf.Clamp01(normalizeTime / matchingTime));
                transform.rotation = Quaternion.Slerp(matchingRotationStart, matchingRotation, Mathf.Clamp01(normalizeTime / matchingTime));
                yield return null;
            }
        }

        StopTargetMatch();
    }

    public override void OnMarkedAsPlayer(bool isPlayer)
    {
        base.OnMarkedAsPlayer(isPlayer);
    }

    public void Push(Vector3 push)
    {
        // Flattened to horizontal, and it replaces any push still decaying rather than adding to
        // it.
        push.y = 0;
        punchForce = push;
    }

    public void Move(Vector3 movement)
    {
        bean.Move(movement);
    }

    public override void OnDamaged(DamageData damage)
    {
        base.OnDamaged(damage);

        if (damage.attacker == null)
            return;

        if (damage.attacker != null && damage.playReaction)
        {
            // Turns to face the attacker on the ground plane before playing the hit reaction.
            transform.rotation = Quaternion.LookRotation((damage.attacker.transform.position - transform.position).WithY(0).normalized, Vector3.up);
            if (damage.attackData == null)
            {
                // Without attack data, this fixed reaction state is used.
                actor.anim.animator.CrossFadeInFixedTime("top_right", 0.1f, 0);
                return;
            }
            actor.anim.animator.CrossFadeInFixedTime(damage.attackData.hitReaction, 0.1f, 0);
        }
    }

    private void OnAnimStateEnter(AnimatorStateInfo stateInfo)
    {
        if (stateInfo.IsTag("main"))
        {
            canDive = true;
        }

        // Checked after the "main" tag, so a state tagged both ways ends with diving disabled.
        if (stateInfo.IsTag("getup") || stateInfo.IsTag("damage"))
        {
            canDive = false;
        }
    }

    private void OnAnimStateExit(AnimatorStateInfo stateInfo)
    {

    }

    private void OnRagdollToggled(bool enable)
    {

    }

    public void StartDive()
    {
        isDiving = true;
    }

    public void StopDiving()
    {
        isDiving = false;
        // Ending a dive allows the next one immediately.
        canDive = true;
    }

    public override void OnActorPooled()
    {
        base.OnActorPooled();
        // Only the diving flag is reset; canDive keeps its value.
        isDiving = false;
    }

    public static void AddIgnorePair(Actor a, Actor b)
    {
        // A pair is refused if either controller is already a key, so each controller keys at most
        // one pair.
        if (ignorePairs.ContainsKey(a.motor.bean) || ignorePairs.ContainsKey(b.motor.bean))
        {
            return;
        }

        ignorePairs.Add(a.motor.bean, b.motor.bean);
        Physics.IgnoreCollision(a.motor.bean, b.motor.bean);
    }

    public static void RemoveIgnorePair(Actor actor)
    {
        if (ignorePairs.ContainsKey(actor.motor.bean))
        {
            // Re-enables collision with the partner, but only when this actor's controller is the
            // key of a pair.
            Physics.IgnoreCollision(actor.motor.bean, ignorePairs[actor.motor.bean], false);
            ignorePairs.Remove(actor.motor.bean);
        }
    }

    /// <summary>
    /// Returns the capsule's bottom and top points in world space, e.g. center (0,1,0), height 2,
    /// unrotated at the origin gives (0,0,0) and (0,2,0).
    /// </summary>
    public void GetCapsulePoints(out Vector3 point0, out Vector3 point1)
    {
        point0 = bean.transform.TransformPoint(bean.center);
        point1 = bean.transform.TransformPoint(bean.center);

        point0 = point0 - bean.transform.up * bean.height * 0.5f;
        point1 = point1 + bean.transform.up * bean.height * 0.5f;
    }
}
