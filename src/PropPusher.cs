/*
 * After the animator moves the actor, finds up to four colliders overlapping its capsule. For each
 * one with a rigidbody, it sets a velocity that clears the penetration in one physics step and
 * moves the actor the same distance the other way.
 */
using UnityEngine;

public class PropPusher : ActorComponent
{
    public Collider[] buffer = new Collider[4];
    public LayerMask mask;
    CharacterController bean => actor.motor.bean;

    Vector3 pushVector;

    private void OnAnimatorMove()
    {
        CheckForOverlaps();
    }

    void CheckForOverlaps()
    {
        actor.motor.GetCapsulePoints(out Vector3 point1, out Vector3 point2);
        int count = Physics.OverlapCapsuleNonAlloc(point1, point2, bean.radius, buffer, mask);

        for (int i = 0; i < count; i++)
        {
            if(Physics.ComputePenetration(buffer[i], buffer[i].transform.position, buffer[i].transform.rotation, bean, bean.transform.position, bean.transform.rotation, out Vector3 dir, out float dist))
            {
                if(buffer[i].attachedRigidbody)
                {
                    Vector3 pushSpeed = dir * dist;
                    Debug.DrawRay(buffer[i].attachedRigidbody.worldCenterOfMass, pushSpeed, Color.red);

                    // For example, a 0.02 overlap with a 0.02 s fixed step gives 1 unit per
                    // second.
                    buffer[i].attachedRigidbody.linearVelocity = pushSpeed / Time.fixedDeltaTime;

                    pushVector = -pushSpeed;
                    actor.motor.Move(pushVector);
                }
            }
        }        
    }
}
