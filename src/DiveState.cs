/*
 * Starts the actor's dive when the animator enters this state and stops it on exit, caching the
 * actor on first entry.
 */
using UnityEngine;

public class DiveState : StateMachineBehaviour
{
    Actor actor;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        if(!actor)
        {
            actor = animator.GetComponent<Actor>();
        }

        actor.motor.StartDive();
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);
        
        // Exit relies on the actor cached at entry.
        actor.motor.StopDiving();
    }
}
