/*
 * Forwards state entry and exit from the animator to the ActorAnimator on the same object, which
 * is found on the first entry and reused after.
 */
using ELRITRA;
using UnityEngine;

public class StateEnterEvent : StateMachineBehaviour
{
    ActorAnimator anim;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(anim == null)
        {
            anim = animator.GetComponent<ActorAnimator>();
        }

        anim?.OnAnimatorStateEnter(stateInfo);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        anim?.onAnimStateExit.Invoke(stateInfo);
    }
}
