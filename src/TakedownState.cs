/*
 * On entering the state, hands its offset to the fighter's takedown point adjustment, caching the
 * fighter on first entry.
 */
using UnityEngine;

public class TakedownState : StateMachineBehaviour
{
    ActorFighter fighter;
    public Vector3 offset;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(!fighter)
        {
            fighter = animator.GetComponent<ActorFighter>();
        }

        base.OnStateEnter(animator, stateInfo, layerIndex);
        fighter.AdjustTakeDownPoint(offset);
    }
}
