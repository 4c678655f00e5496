/*
 * A clothing piece that registers with the ActorClothes above it when enabled. On Drop it leaves
 * its parent, becomes a solid physics body and returns to the pool after a 10-second wait. Pooling
 * makes it a kinematic trigger again and cancels any pending return.
 */
using System.Collections;
using ELRITRA.Extensions;
using ELRITRA.PoolingSystem;
using UnityEngine;

public class ClothDropItem : MonoBehaviour, ELRITRA.PoolingSystem.IPoolable
{
    Rigidbody m_body;
    public Rigidbody body => m_body ?? (m_body = GetComponent<Rigidbody>());
    
    Collider m_coll;
    public Collider coll => m_coll ?? (m_coll = GetComponentInChildren<Collider>());

    private ActorClothes currentActor;

    private void OnEnable()
    {
        currentActor = GetComponentInParent<ActorClothes>();
        currentActor?.AddDropItem(this);
    }

    public void Drop()
    {
        transform.parent = null;

        coll.isTrigger = false;
        body.isKinematic = false;
        body.WakeUp();
        StartCoroutine(Despawn());
    }

    public void OnObjectSpawned()
    {
    }

    public void OnObjectPooled()
    {
        coll.isTrigger = true;
        body.isKinematic = true;
        StopAllCoroutines();
    }

    IEnumerator Despawn()
    {
        yield return CoroutineExtensions.GetScaledYield(10f);
        ObjectPooler.ReturnToPool(gameObject);
    }
}
