/*
 * Runs one actor's melee combat. Update reads the actor's input flags, resets the combo once the
 * move window has lapsed, and turns punch or kick clicks into DirectionalAttack, which picks a
 * target with SelectTarget and then fires an animator trigger or crossfade. Animator state
 * callbacks and attack callbacks carry the attack forward, and MakeHit sweeps a capsule from the
 * attacking bone and applies damage through the victim's health component. A block click while
 * attackers are telegraphing at this actor can start a paired takedown, which aligns both actors
 * and crossfades each into its half of the reversal animation. Telegraphs are kept in each
 * target's currentAttackers list, which the takedown check reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ELRITRA;
using ELRITRA.Extensions;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

public class ActorFighter : ActorComponent
{
    /* static members */
    public static event Action<Actor, Actor> OnAttackBlocked;
    // Called when one of the actors dodges the attack of another
    public static event Action<Actor, Actor> OnAttackDodged;
    /// <summary>
    /// Raised at most once per MakeHit call, with every victim whose health reached zero in that
    /// sweep, and only when two or more died.
    /// </summary>
    public static event Action<Actor, Actor[]> OnMultikill;
    // Called when one of the actors starts a parry animation
    public static event Action<Actor, Actor, TakedownAnimationConfig> OnParryStarted;
    // Called when one of the actors cancels a parry animation (auto or otherwise)
    public static event Action<Actor> OnParryCanceled;
    // Called when one of the actors completes a parry animation (automatically)
    public static event Action<Actor, Actor, TakedownAnimationConfig> OnParryCompleted;
    /// <summary>
    /// Raised by StartAttackTelegraph only when a new actor is added; onActorRemovedFromAttackers
    /// mirrors this in StopAttackTelegraph.
    /// </summary>
    public event Action<Actor> onActorAddedToAttackers;
    public event Action<Actor> onActorRemovedFromAttackers;
    /// <summary>
    /// Receives the name passed to AttackStateEnter; onEndedAttackState gets lastAttackNameEntered
    /// every time ToggleHitProcess(false) runs, which can happen more than once per attack.
    /// </summary>
    public Action<string> onStartedAttackState;
    public Action<string> onEndedAttackState;
    /// <summary>
    /// Invoked in MakeHit after damage is applied to each victim, whether or not that hit killed
    /// it.
    /// </summary>
    public Action<Actor> onHitLanded;

    /* properties */
    private Animator animator => m_animator ?? (m_animator = GetComponent<Animator>());

    /// <summary>
    /// Attack flow states, passed to ChangeAttackState from input handling, animation callbacks and
    /// hit results.
    /// </summary>
    public enum AttackState
    {
        None, // no lock, valid state to start new attack if there are no attacking enemies
        Locked, // cannot initiate another attack from this position
        Entry, // selecting target and entering new attack
        Prediction, // new attack may be input at this point for chained attack
        Ready // new attack will play if player didn't input more attacks 
    };


    private Coroutine stopFrameCor;
    /// <summary>
    /// Real-time seconds that FrameStop holds the time scale at 0.01 before restoring it to 1.
    /// </summary>
    public float frameStopTime = 0.1f;
    /// <summary>
    /// Reset to 0 by CancelAttack, SetComboStep and the move-window timeout in Update.
    /// </summary>
    [Space] public int comboStep;
    /// <summary>
    /// 0 means nothing is queued, 1 a punch that fires hit_A, and 2 a kick; any non-zero value
    /// other than 1 fires hit_B in DirectionalAttack.
    /// </summary>
    public int predictedNextMove;
    /// <summary>
    /// Copied into attackBoneMapping in Awake. Element 0 is the fallback that GetAttackingBone
    /// returns, so the array must not be empty, and two entries with the same boneType make
    /// Dictionary.Add throw.
    /// </summary>
    public BodyBone[] attackBone;
    /// <summary>
    /// Half-angle in degrees. DirectionalAttack uses it to treat a target as in front, and MakeHit
    /// uses it as the cone, measured from the victim's forward, in which a block counts.
    /// </summary>
    [Range(1, 89)] public float frontAttackAngle = 60;
    /// <summary>
    /// A target whose absolute angle exceeds 180 minus this value plays attack_back; with the
    /// default 45 that means more than 135 degrees.
    /// </summary>
    [Range(1, 89)] public float backAttackAngle = 45;

    /// <summary>
    /// Set true on entering an attack-tagged state and false on entering an untagged one.
    /// </summary>
    private bool attacking;
    public bool processHitboxes;
    private Vector3 lastSwingPoint;
    public LayerMask hitScanMask;
    public LayerMask targetScanMask;
    /// <summary>
    /// These per-sweep lists give each rigidbody at most one impulse and each actor at most one
    /// damage roll, even when several of its colliders overlap. Both are cleared at the end of
    /// MakeHit.
    /// </summary>
    private List<Rigidbody> currentAttackBodies = new List<Rigidbody>(5);
    private List<Actor> currentAttackVictims = new List<Actor>(5);
    /// <summary>
    /// Shared non-allocating buffer for both the target sphere and the hit capsule, so either query
    /// sees at most 32 colliders.
    /// </summary>
    private Collider[] searchArray = new Collider[32];
    private Animator m_animator;

    public bool isPerformingTakedown;
    public bool isReceivingTakedown;
    public Actor takedownVictim;
    private float takedownStartOffset;

    public Dictionary<HumanBodyBones, BodyBone> attackBoneMapping = new Dictionary<HumanBodyBones, BodyBone>();
    public bool isBlocking;

    /// <summary>
    /// Normally changed together with lastTargetActor through ChangeTarget; OnActorKilled clears
    /// both directly.
    /// </summary>
    public Transform lastTarget;
    public Actor lastTargetActor;

    public float hitScanRadiusMult = 2f;
    public string lastAttackNameEntered = "";

    /// <summary>
    /// Holds the actors currently telegraphing an attack at this one. Each adds itself via
    /// StartAttackTelegraph when entering an attack state, and CheckTakedownPossibility reads the
    /// list.
    /// </summary>
    public List<Actor> currentAttackers = new List<Actor>();
    public float targetScanRadius = 3f;

    private Vector3 lastScanStart;
    private Vector3 lastScanEnd;
    private float lastHit;
    public float damage = 15;
    /// <summary>
    /// Seconds after the last OnAttackReachedNextMove before Update resets the combo; for example,
    /// a stamp at 10.0 keeps the combo until Time.time passes 11.5.
    /// </summary>
    public float nextMoveWIndow = 1.5f;
    /// <summary>
    /// Starting at float.MinValue makes the reset in Update run every frame until the first
    /// move-selection point is reached.
    /// </summary>
    private float lastMoveSelectionWindow = float.MinValue;

    private void Awake()
    {
        // re-map attacking bone array to a dictionary
        foreach (var item in attackBone)
        {
            attackBoneMapping.Add(item.boneType, item);
        }

        actor.anim.onAnimStateEnter += OnAnimStateEnter;
        actor.anim.onAnimStateExit += OnAnimStateExit;
        // Static subscription, removed again in OnDestroy so a destroyed fighter stops receiving
        // kill notifications.
        Actor.OnActorKilled += OnActorKilled;
    }

    private void OnDestroy()
    {
        actor.anim.onAnimStateEnter -= OnAnimStateEnter;
        actor.anim.onAnimStateExit -= OnAnimStateExit;
        Actor.OnActorKilled -= OnActorKilled;
    }

    private void Update()
    {
        // Dead fighters ignore all input, including block.
        if (actor.health.currentHealth <= 0)
        {
            return;
        }

        // During a takedown, input is ignored and the combo timeout does not run.
        if (isPerformingTakedown)
        {
            return;
        }

        // Once nextMoveWIndow seconds have passed since the last move-selection point, the combo
        // and any queued move are cleared.
        if (Time.time - nextMoveWIndow > lastMoveSelectionWindow)
        {
            ChangeComboStep(0);
            predictedNextMove = 0;
            ChangeAttackState(AttackState.None);
        }

        // Block hold is mirrored even while diving, but a block click only tries a takedown when
        // not diving.
        isBlocking = actor.input.blockHold;
        if (actor.input.blockClick && !actor.motor.isDiving)
        {
            CheckTakedownPossibility();
        }

        if (actor.motor.isDiving)
        {
            return;
        }

        // The return makes a punch win over a kick clicked in the same frame.
        if (actor.input.punchClick)
        {
            predictedNextMove = 1;
            DirectionalAttack();
            return;
        }

        if (actor.input.kickClick)
        {
            predictedNextMove = 2;
            DirectionalAttack();
        }
    }

    private void CheckTakedownPossibility()
    {
        if (isPerformingTakedown)
        {
            return;
        }

        if (currentAttackers.Count == 0)
        {
            return;
        }

        // Only the nearest attacker is considered; if its last attack has no parry entry, no
        // farther attacker is tried.
        var distanceOrderedActorsList = currentAttackers.OrderBy(x =>
            Vector3.Distance(transform.position, x.transform.position)).ToList();

        // Find a valid takeddown partner
        var firstValidAttacker = distanceOrderedActorsList.First();
        if (firstValidAttacker == null)
        {
            return;
        }

        // start takedown animation
        for (int i = 0; i < AnimationInfo.parryList.Count; i++)
        {
            // The first parryList config whose attackName equals the attacker's last entered
            // attack is used.
            if (firstValidAttacker.fighter.lastAttackNameEntered == AnimationInfo.parryList[i].attackName)
            {
                StartTakedown(firstValidAttacker, AnimationInfo.parryList[i]);
                break;
            }
        }
    }

    private void StartTakedown(Actor victim, TakedownAnimationConfig config)
    {
        // Get victim actor
        for (int i = 0; i < GameModeBase.actors.Count; i++)
        {
            // Adds an ignore pair between this actor and every other actor in GameModeBase.actors,
            // not only the victim.
            if (GameModeBase.actors[i] == actor)
            {
                continue;
            }

            ActorMotor.AddIgnorePair(actor, GameModeBase.actors[i]);
        }


        takedownVictim = victim;
        // Both actors are placed around their midpoint, facing the victim along the horizontal
        // plane.
        var point = (this.transform.position + victim.transform.position) * 0.5f;
        var rotation = Quaternion.LookRotation(
            (victim.transform.position - transform.position).WithY(0).normalized, Vector3.up);

        var currentState = victim.anim.animator.GetCurrentAnimatorStateInfo(0);
        // A victim still in a main-tagged state is read through its next, transitioning state
        // instead.
        if (currentState.IsTag("main"))
        {
            currentState = victim.anim.animator.GetNextAnimatorStateInfo(0);
        }

        var clips = victim.anim.animator.GetCurrentAnimatorClipInfo(0);

        // With no clip on the current state, the next state's clip is tried. If there is none
        // there either, the takedown is dropped and the ignore pair added above is removed.
        if (clips == null || clips.Length == 0)
        {
            currentState = victim.anim.animator.GetNextAnimatorStateInfo(0);
            clips = victim.anim.animator.GetNextAnimatorClipInfo(0);
            if (clips == null || clips.Length == 0)
            {
                ActorMotor.RemoveIgnorePair(actor);
                return;
            }
        }

        AnimationClip currentClip = clips[0].clip;


        // startOffset is how many seconds into its clip the victim is at its attackSpeed; for
        // example, normalizedTime 0.5 on a 1.2 s clip at attackSpeed 2 gives 0.3 s.
        float startOffset =
            currentState.normalizedTime * currentClip.length / victim.anim.animator.GetFloat("attackSpeed");
        float lengthRatio = currentClip.length / config.animationLength;
        // This reduces to startOffset divided by the victim clip length, which is 0.25 in the
        // example above.
        float normOffset = startOffset / config.animationLength / lengthRatio;

        // Both sides start at the same offset, and the receiver is turned 180 degrees so the pair
        // face each other.
        StartTakeDownAttacker(point, rotation, config, startOffset, normOffset);
        victim.fighter.StartTakeDownReceiver(point, rotation * Quaternion.Euler(0, 180, 0), config, startOffset,
            normOffset);

        OnParryStarted?.Invoke(actor, victim, config);
    }


    private void LateUpdate()
    {
        if (actor.health.currentHealth <= 0)
        {
            return;
        }
        var leftFoot = GetAttackingBone(HumanBodyBones.LeftFoot);
        var rightFoot = GetAttackingBone(HumanBodyBones.RightFoot);
        var leftTransformed = transform.InverseTransformPoint(leftFoot.transform.position);
        var rightTransformed = transform.InverseTransformPoint(rightFoot.transform.position);
        // front_side is 1 when the right foot sits further forward than the left in local space,
        // otherwise -1. Without both feet mapped, both reads fall back to attackBone[0] and the
        // result is -1.
        animator.SetFloat("front_side", rightTransformed.z > leftTransformed.z ? 1 : -1);
    }

    /// <summary>
    /// Waits one frame, then slows time to 0.01. The realtime wait is needed because a scaled wait
    /// would pass 100 times slower at that scale.
    /// </summary>
    private IEnumerator FrameStop()
    {
        yield return null;
        Time.timeScale = 0.01f;
        yield return new WaitForSecondsRealtime(frameStopTime);
        Time.timeScale = 1;
    }


    public override void OnActorSpawned()
    {
        base.OnActorSpawned();
        CancelAttack();
    }


    public override void OnRagdollToggle(bool enabled)
    {
        base.OnRagdollToggle(enabled);
        // Toggling ragdoll either way cancels the attack and ends this actor's takedown flag.
        CancelAttack();
        ChangeAttackState(AttackState.Locked);
        ChangeTakedownState(false);
    }

    public override void OnDamaged(DamageData damage)
    {
        base.OnDamaged(damage);
        // Any damage taken interrupts the current attack and drops the queued move.
        CancelAttack();
    }

    public override void OnKilled(DamageData damage)
    {
        base.OnKilled(damage);

        if (isPerformingTakedown)
        {
            // If this fighter dies during a takedown, its victim is dropped into ragdoll.
            takedownVictim?.ragdoll.ToggleRagdoll(true, true);
        }

        CancelAttack();

        // reset attack telegraph for entering actors
        for (int i = currentAttackers.Count - 1; i >= 0; i--)
        {
            StopAttackTelegraph(currentAttackers[i]);
        }
    }

    private void OnAnimStateEnter(AnimatorStateInfo stateInfo)
    {
        // Back in a main-tagged state, stale hit triggers are cleared so an earlier click cannot
        // start an attack later.
        if (stateInfo.IsTag("main"))
        {
            animator.ResetTrigger("hit_A");
            animator.ResetTrigger("hit_B");
            isReceivingTakedown = false;
            return;
        }

        if (stateInfo.IsTag("damage"))
        {
            ToggleHitProcess(false);
            ChangeAttackState(AttackState.Locked);
        }
        else if (stateInfo.IsTag("attack"))
        {
            attacking = true;
            isBlocking = false;
            // Registers this actor in its target's currentAttackers, which is what allows the
            // target to attempt a takedown.
            lastTargetActor?.fighter.StartAttackTelegraph(actor);
        }
        else if (stateInfo.IsTag("getup"))
        {
            CancelAttack();
            ChangeAttackState(AttackState.Locked);
            isBlocking = false;
            isReceivingTakedown = false;
        }
        else if (stateInfo.IsTag("takedown"))
        {
            ChangeTakedownState(true);
            isBlocking = false;
        }
        else
        {
            attacking = false;
            isBlocking = false;
        }
    }

    private void OnAnimStateExit(AnimatorStateInfo stateInfo)
    {
        if (stateInfo.IsTag("main"))
        {
            return;
        }

        if (stateInfo.IsTag("attack"))
        {
            if (!animator.GetCurrentAnimatorStateInfo(0).IsTag("attack"))
            {
                lastTargetActor?.fighter.StopAttackTelegraph(actor);
            }

            lastTargetActor?.fighter.StopAttackTelegraph(actor);
            return;
        }

        if (stateInfo.IsTag("damage"))
        {
            ChangeAttackState(AttackState.Locked);
            return;
        }

        if (stateInfo.IsTag("getup"))
        {
            CancelAttack();
            return;
        }

        if (stateInfo.IsTag("takedown"))
        {
            // Leaving a takedown state undoes what StartTakedown set up: the ignore pairs, victim
            // and target. It also raises OnParryCanceled.
            ChangeTakedownState(false);
            ActorMotor.RemoveIgnorePair(actor);
            takedownVictim = null;
            ChangeTarget(null);
            OnParryCanceled?.Invoke(actor);
            isReceivingTakedown = false;
        }
    }

    public void AdjustTakeDownPoint(Vector3 offset)
    {
    }

    /// <summary>
    /// Target-matches this actor to offsetA, rotated into the takedown frame, and crossfades into
    /// reversalNameA starting startOffset seconds in. Fade and match times shrink by startOffset
    /// and are clamped to 0..1, so a startOffset of 0.3 gives a zero-length fade.
    /// </summary>
    public void StartTakeDownAttacker(Vector3 point, Quaternion rotation, TakedownAnimationConfig reversal,
        float startOffset, float normOffset)
    {
        var attackerMatch = Mathf.Clamp01(reversal.targetMatchTime - startOffset);
        actor.motor.StartTargetMatch(point + rotation * reversal.offsetA, rotation, attackerMatch);
        animator.CrossFadeInFixedTime(reversal.reversalNameA, Mathf.Clamp01(0.1f - startOffset), 0, startOffset);
    }

    /// <summary>
    /// Works like the attacker side with offsetB and reversalNameB, but first cancels this actor's
    /// own attack. It also sets isReceivingTakedown, which ApplyDamage uses to keep the actor alive
    /// through non-final takedown hits.
    /// </summary>
    public void StartTakeDownReceiver(Vector3 point, Quaternion rotation, TakedownAnimationConfig reversal,
        float startOffset, float normOffset)
    {
        CancelAttack();
        ChangeAttackState(AttackState.Locked);
        var receiverMatch = Mathf.Clamp01(reversal.targetMatchTime - startOffset);
        actor.motor.StartTargetMatch(point + rotation * reversal.offsetB, rotation, receiverMatch);
        animator.CrossFadeInFixedTime(reversal.reversalNameB, Mathf.Clamp01(0.1f - startOffset), 0, startOffset);
        isReceivingTakedown = true;
    }


    /// <summary>
    /// Resets the combo, the queued move, hit processing (firing onEndedAttackState) and the hit
    /// triggers, then withdraws this actor from its target's attackers.
    /// </summary>
    public void CancelAttack()
    {
        ChangeAttackState(AttackState.None);
        ChangeComboStep(0);
        predictedNextMove = 0;
        ToggleHitProcess(false);
        animator.ResetTrigger("hit_A");
        animator.ResetTrigger("hit_B");
        // attacker lost track of the target, reset attack telegraph
        lastTargetActor?.fighter.StopAttackTelegraph(actor);
    }

    public void SetComboStep(int step)
    {
        ChangeComboStep(step);
        predictedNextMove = 0;
    }

    public void ChangeComboStep(int step)
    {
        comboStep = step;
    }

    public void ChangeAttackState(AttackState state)
    {
    }

    public void ChangeTakedownState(bool enable)
    {
        isPerformingTakedown = enable;
    }

    /// <summary>
    /// Disabling reports the end of lastAttackNameEntered even if hit processing was already off.
    /// </summary>
    public void ToggleHitProcess(bool enable)
    {
        processHitboxes = enable;
        if (!enable)
        {
            onEndedAttackState?.Invoke(lastAttackNameEntered);
        }
    }

    /// <summary>
    /// Records the name that the parry, block and takedown checks compare against.
    /// </summary>
    public void AttackStateEnter(string name)
    {
        lastAttackNameEntered = name;
        onStartedAttackState?.Invoke(name);
    }


    // attack animations have Attack_State events on specific frames 
    // to designate the actions that can be taken at the time
    public void OnAttackReachedNextMovePrediction()
    {
        ChangeAttackState(AttackState.Prediction);
    }

    /// <summary>
    /// A punch or kick clicked during the attack chains here, and the time stamp restarts the
    /// nextMoveWIndow countdown.
    /// </summary>
    public void OnAttackReachedNextMove()
    {
        ChangeAttackState(AttackState.Ready);
        ToggleHitProcess(false);
        if (predictedNextMove > 0)
        {
            DirectionalAttack();
        }

        lastMoveSelectionWindow = Time.time;
    }

    public void OnAttackReachedEnd()
    {
        // Blends back to idle over 0.25 s whatever move is queued.
        animator.CrossFadeInFixedTime("idle", 0.25f, 0, 0);
    }

    private void DirectionalAttack()
    {
        SelectTarget();
        ChangeAttackState(AttackState.Entry);
        var angle = 0f;
        // With no target, the angle comes from move input in local space. With zero input the
        // normalized vector is zero and the angle is 0, so a neutral attack counts as frontal.
        if (lastTarget == null)
        {
            angle = Vector3.SignedAngle(Vector3.forward,
                transform.InverseTransformVector(actor.input.moveInput).normalized,
                Vector3.up);
        }
        else
        {
            Vector3 targetDir = (lastTarget.position - transform.position).normalized;
            Debug.DrawRay(transform.position + Vector3.up * 2, targetDir, Color.green, 1.0f);
            angle = Vector3.SignedAngle(transform.forward, targetDir, Vector3.up);
        }

        // With the defaults, 30 degrees is frontal, 100 is a side angle and 150 plays attack_back
        // without using the queued move. Front and side angles both fire hit_A or hit_B.
        if (Mathf.Abs(angle) > frontAttackAngle)
        {
            if (Mathf.Abs(angle) > 180f - backAttackAngle)
            {
                animator.CrossFadeInFixedTime("attack_back", 0.05f, 0, 0);
            }
            else if (predictedNextMove > 0)
            {
                if (predictedNextMove == 1)
                {
                    animator.SetTrigger("hit_A");
                }
                else
                {
                    animator.SetTrigger("hit_B");
                }
            }
        }
        else
        {
            if (predictedNextMove > 0)
            {
                if (predictedNextMove == 1)
                {
                    animator.SetTrigger("hit_A");
                }
                else
                {
                    animator.SetTrigger("hit_B");
                }
            }
        }
    }

    public void StartAttackTelegraph(Actor attacker)
    {
        // Duplicates are ignored, so each attacker is listed at most once and the added event
        // fires once per entry.
        if (currentAttackers.Contains(attacker))
        {
            return;
        }

        currentAttackers.Add(attacker);
        onActorAddedToAttackers?.Invoke(attacker);
    }

    public void StopAttackTelegraph(Actor attacker)
    {
        if (!currentAttackers.Contains(attacker))
        {
            return;
        }

        currentAttackers.Remove(attacker);
        onActorRemovedFromAttackers?.Invoke(attacker);
    }

    public void SelectTarget()
    {
        // The sphere is centred one unit above this actor's position.
        int count = Physics.OverlapSphereNonAlloc(transform.position + Vector3.up, targetScanRadius, searchArray,
            targetScanMask);

        if (count == 0)
        {
            ChangeTarget(null);
            return;
        }

        // Drops same-team actors and this actor. The query is lazy, so Count, OrderBy and
        // ElementAt each enumerate it again.
        var orderedList = searchArray
            .Take(count)
            .Select(x => x.GetComponent<Actor>())
            .Where(x => x.team != actor.team && x != actor);

        if (orderedList.Count() == 0)
        {
            ChangeTarget(null);
            return;
        }

        // With move input under 0.2 the nearest enemy is chosen; otherwise the enemy whose
        // direction is closest in angle to the move input is chosen.
        if (actor.input.moveInput.magnitude < 0.2f)
        {
            orderedList = orderedList.OrderBy(x =>
                Vector3.Distance(transform.position, x.transform.position));
            ChangeTarget(orderedList.ElementAt(0).transform);
            return;
        }


        orderedList = orderedList.OrderBy(x =>
            Vector3.Angle(x.transform.position - transform.position, actor.input.moveInput));
        ChangeTarget(orderedList.ElementAt(0).transform);
    }

    private void ChangeTarget(Transform target)
    {
        if (lastTargetActor)
        {
            // Withdraws the telegraph from the old target first, even when the new target is the
            // same actor.
            lastTargetActor.fighter.StopAttackTelegraph(actor);
        }

        lastTarget = target;
        lastTargetActor = lastTarget?.GetComponent<Actor>();
    }

    public void MakeHit(AnimationEvent animationEvent)
    {
        // Only hit when a clip is the most significant 
        if (animationEvent.animatorClipInfo.weight < 0.75f)
        {
            return;
        }

        // The event's object parameter supplies the push vector, hit height and bone. Without it,
        // the right hand and the forward direction are used and an error is logged.
        var attackData = (AttackData)animationEvent.objectReferenceParameter;
        var bone = GetAttackingBone(HumanBodyBones.RightHand);
        var forceVector = transform.forward;
        var hitHeight = 1f;
        if (attackData == null)
        {
            Debug.LogError("No attack data on attack animation '" + lastAttackNameEntered + "'");
        }
        else
        {
            forceVector = transform.TransformVector(attackData.hitVector);
            hitHeight = attackData.hitHeight;
            bone = GetAttackingBone(attackData.attackingBone);
        }

        // The capsule runs horizontally from this actor's own axis, at the bone's height, out to
        // the bone, with radius hitScanRadiusMult.
        var attackingUpper = transform.position.WithY(bone.transform.position.y);
        var attackingLower = bone.transform.position;
        lastScanStart = attackingUpper;
        lastScanEnd = attackingLower;
        lastHit = Time.time;
        int cnt = Physics.OverlapCapsuleNonAlloc(attackingUpper, attackingLower, hitScanRadiusMult, searchArray,
            hitScanMask);

        if (cnt == 0)
        {
            return;
        }

        Debug.DrawLine(attackingUpper, attackingLower, Color.red, 1.0f);
        var killed = new List<Actor>();
        for (int i = 0; i < cnt; i++)
        {
            // Skips this actor's own colliders by comparing hierarchy roots.
            if (searchArray[i].transform.root == transform)
            {
                continue;
            }

            var col = searchArray[i];
            var pos = col.ClosestPoint(transform.position + Vector3.up * hitHeight);
            var rb = col.attachedRigidbody;
            if (rb != null && !this.currentAttackBodies.Contains(rb))
            {
                // Each rigidbody is pushed once per sweep, at its collider's point closest to
                // hitHeight above this actor.
                rb.AddForceAtPosition(forceVector * 10.0f, pos, ForceMode.Impulse);
                currentAttackBodies.Add(rb);
            }

            var act = col.GetComponentInParent<Actor>();
            if (act == null || act == actor || actor.team == act.team || currentAttackVictims.Contains(act))
            {
                continue;
            }

            // The victim is recorded before the dead, dodge, takedown and block checks, so its
            // other colliders in this sweep are skipped as well.
            currentAttackVictims.Add(act);
            if (act.health.currentHealth <= 0)
            {
                continue;
            }

            if (act.motor.isDiving)
            {
                OnAttackDodged?.Invoke(actor, act);
                continue;
            }

            if (act.fighter.isPerformingTakedown)
            {
                continue;
            }

            // Check if the parent of collider is blocking
            var v = act.transform.position - transform.position;
            // A block needs three things: the victim faces the attacker within frontAttackAngle,
            // is holding block, and the attack name is in AnimationInfo.blocks. A successful block
            // also stops this attacker's hit processing.
            if (Vector3.Angle(act.transform.forward, -v) < frontAttackAngle && act.fighter.isBlocking &&
                AnimationInfo.blocks.Contains(lastAttackNameEntered))
            {
                ToggleHitProcess(false);
                ChangeAttackState(AttackState.Locked);
                OnAttackBlocked?.Invoke(actor, act);
                SFXOneShotters.PlayBlockedSFX(pos);
                continue;
            }

            BodyBone bodyBone = col.GetComponent<BodyBone>();

            act.health.ApplyDamage(new DamageData
            {
                attacker = actor,
                amount = damage,
                direction = forceVector,
                hitBone = bodyBone,
                point = pos,
                playReaction = true,
                attackData = attackData
            });
            onHitLanded?.Invoke(act);
            // Health is read again after ApplyDamage to collect kills for OnMultikill.
            if (act.health.currentHealth <= 0) killed.Add(act);
        }
        if (killed.Count > 1) OnMultikill?.Invoke(actor, killed.ToArray());

        currentAttackVictims.Clear();
        currentAttackBodies.Clear();
    }


    public BodyBone GetAttackingBone(HumanBodyBones boneType)
    {
        if (attackBoneMapping.TryGetValue(boneType, out var foundBone))
        {
            return foundBone;
        }

        return attackBone[0];
    }


    /// <summary>
    /// Performs the same parryList lookup that CheckTakedownPossibility does inline, but only
    /// reports whether a match exists.
    /// </summary>
    public bool CanParryAttack(string attackName)
    {
        for (int i = 0; i < AnimationInfo.parryList.Count; i++)
        {
            if (AnimationInfo.parryList[i].attackName == attackName)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Called for every death; the parameter hides the component's actor field, so here actor is
    /// the one that died.
    /// </summary>
    private void OnActorKilled(Actor actor, DamageData damage)
    {
        if (takedownVictim == actor)
        {
            Debug.Log("Takedown kill");
            // A victim killed by a hit not marked takedownEnd is sent to idle and this fighter's
            // takedown flag is cleared. A takedownEnd hit leaves the takedown animation running.
            if (damage.attackData != null && !damage.attackData.takedownEnd)
            {
                actor.anim.animator.CrossFadeInFixedTime("idle", 0.25f);
                isPerformingTakedown = false;
            }
        }

        if (lastTargetActor == actor)
        {
            // A dead target is dropped directly, without calling StopAttackTelegraph.
            lastTarget = null;
            lastTargetActor = null;
        }
    }
}
