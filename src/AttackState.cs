/*
 * Drives one attack animation state. On entry it resets three one-shot timings bound to fighter
 * callbacks, reports the combo step, and finds where the hit clip's MakeHit event falls as a
 * fraction of the clip. Each update fires the timings as normalized time passes them. Until that
 * hit fraction, and outside transitions, it also pulls the root toward a spot a set distance from
 * the last target, facing it.
 */
using System;
using ELRITRA.Extensions;
using UnityEngine;

public class AttackState : StateMachineBehaviour
{
    public string animationName;
    ActorFighter fighter;
    public int comboStep;
    public bool comboEnd;
    public AttackData attackData;

    public StateTiming nextMovePrediction = new StateTiming() { timing = 0.25f };
    public StateTiming nextMove = new StateTiming() { timing = 0.75f };
    public StateTiming attackExit = new StateTiming() { timing = 1 };

    float enterTime;
    float attackTime;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);

        // Binds the fighter and its callbacks once per behaviour instance, on first entry.
        if (!fighter)
        {
            fighter = animator.GetComponent<ActorFighter>();

            nextMovePrediction.SetupAction(fighter.OnAttackReachedNextMovePrediction);
            nextMove.SetupAction(fighter.OnAttackReachedNextMove);
            attackExit.SetupAction(fighter.OnAttackReachedEnd);
        }

        nextMovePrediction.Reset();
        nextMove.Reset();
        attackExit.Reset();
        fighter.SetComboStep(comboStep);
        fighter.AttackStateEnter(animationName);

        for (int i = 0; i < attackData.hitAnimation.events.Length; i++)
        {
            if(attackData.hitAnimation.events[i].functionName == "MakeHit")
            {
                // For example, a MakeHit event at 0.3 s in a 0.6 s clip gives 0.5, so matching
                // runs over the first half of the state.
                attackTime = attackData.hitAnimation.events[i].time / attackData.hitAnimation.length;
                break;
            }
        }

        enterTime = stateInfo.normalizedTime;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateUpdate(animator, stateInfo, layerIndex);

        nextMovePrediction.Update(stateInfo.normalizedTime);

        // A combo-ending attack never offers the next move.
        if(!comboEnd)
        {
            nextMove.Update(stateInfo.normalizedTime);
        }

        attackExit.Update(stateInfo.normalizedTime);

        // Skips matching while any transition on this layer is under way.
        if(animator.GetAnimatorTransitionInfo(layerIndex).normalizedTime > 0)
        {
            return;
        }

        if(Mathf.Clamp01(stateInfo.normalizedTime / attackTime) < 1)
        {
            if (fighter.lastTarget != null)
            {
                // Flat direction from the target to the attacker; with the attacker at (3,0,0) and
                // the target at the origin it is (1,0,0), and a distanceOffset of 1 puts the
                // matched position at (1,0,0).
                Vector3 direction = (animator.transform.position - fighter.lastTarget.position).WithY(0).normalized;
                float distance = attackData.distanceOffset;
                Debug.DrawRay(fighter.lastTarget.position, direction * distance, Color.cyan);
                Vector3 position = fighter.lastTarget.position + direction * distance;
                // LookRotation faces away from the target, so the extra 180 degrees turns the root
                // back toward it, plus angleOffset.
                Quaternion rotation = Quaternion.LookRotation(direction, Vector3.up) * Quaternion.Euler(0, 180 + attackData.angleOffset, 0);
                // Non-players get a position weight of 0.1 per axis, so they move only slightly
                // toward the spot, while rotation is matched at full weight.
                Vector3 mask = fighter.actor.isPlayer ?  Vector3.one : Vector3.one * 0.1f;

                animator.MatchTarget(position, rotation, AvatarTarget.Root, new MatchTargetWeightMask(mask, 1), enterTime, attackTime);                
            }
        }
    }
}

[Serializable]
public struct StateTiming
{
    public float timing;
    public bool reached;
    public Action onReached;

    public void SetupAction(Action action)
    {
        onReached = action;
    }

    public void Reset()
    {
        reached = false;       
    }

    /// <summary>
    /// Fires onReached once per Reset, on the first update at or past timing; because this is a
    /// struct, it must be called on the stored field to keep reached.
    /// </summary>
    public void Update(float animationNormalizedTime)
    {
        if (!reached && animationNormalizedTime >= timing)
        {
            reached = true;
            onReached?.Invoke();
        }
    }
}
