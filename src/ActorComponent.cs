/*
 * Base for per-actor behaviours. It takes its Actor from Initialize or finds it in a parent, and
 * offers empty hooks that the Actor calls when relaying damage, death, ragdoll, pool, team, name
 * and player changes.
 */
using UnityEngine;

public class ActorComponent : MonoBehaviour
{
    private Actor m_actor;
    public Actor actor => m_actor ?? (m_actor =  GetComponentInParent<Actor>());

    public virtual void Initialize(Actor actor)
    {
        m_actor = actor;
    }

    public virtual void OnDamaged(DamageData damage) { }
    public virtual void OnKilled(DamageData damage) { }
    public virtual void OnMarkedAsPlayer(bool isPlayer) { }
    public virtual void OnChangedTeam(int team) { }
    public virtual void OnChangedName(string name) { }
    public virtual void OnActorSpawned() { }
    public virtual void OnActorPooled() { }
    public virtual void OnRagdollToggle(bool enabled) { }

}
