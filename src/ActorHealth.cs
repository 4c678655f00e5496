/*
 * Keeps an actor's health and turns each incoming hit into a damage or a kill notification.
 * ApplyDamage scales the amount by the player or enemy multiplier, caps it during a non-final
 * takedown hit, and raises onDamageReceived or onKilled. ApplyDamage does not subtract anything
 * itself; the OnDamaged and OnKilled overrides change currentHealth. Only the player regenerates
 * health.
 */
using System;
using ELRITRA;
using UnityEngine;

public class ActorHealth : ActorComponent
{
    public event Action<DamageData> onDamageReceived;
    public event Action<DamageData> onKilled;
    public float currentHealth;
    private Transform m_shouter;
    private float lastHit;

    public float recoveryDelay = 2f;
    public float recoveryRate = 15f;

    private Transform shouter => m_shouter ??= actor.anim.animator.GetBoneTransform(HumanBodyBones.Head);
    public float maxHealth => actor.attributes.maxHealth;

    public float GetLastHitTime()
    {
        return lastHit;
    }

    public override void OnActorSpawned()
    {
        base.OnActorSpawned();
        currentHealth = maxHealth;
    }


    public void ApplyDamage(DamageData damage)
    {
        if (currentHealth <= 0f)
        {
            return;
        }

        damage.amount *= damage.attacker.isPlayer ? GameModeBase.playerDamageMult : GameModeBase.enemyDamageMult;
        if (actor.fighter.isReceivingTakedown && damage.attackData != null && !damage.attackData.takedownEnd)
        {
            // For example, with 10 health left, a non-final takedown hit of 30 is cut to 9,
            // leaving the receiver at 1.
            damage.amount = Mathf.Min(currentHealth - 1f, damage.amount);
        }
        
        // A hit equal to the remaining health counts as a kill, and its amount is trimmed to what
        // was left.
        if (currentHealth > damage.amount)
        {
            onDamageReceived?.Invoke(damage);
        }
        else
        {
            damage.amount = currentHealth;
            onKilled?.Invoke(damage);
        }


        lastHit = Time.time;
        EffectOneShotters.SpawnHit(damage.point);
        SFXOneShotters.PlayHitSFX(damage.point);
    }

    private void Update()
    {
        if (!actor.isPlayer || currentHealth <= 0f)
        {
            return;
        }

        // recover health after recoveryDelay, while alive
        if (lastHit + recoveryDelay < Time.time && currentHealth < maxHealth)
        {
            currentHealth = Mathf.MoveTowards(currentHealth, maxHealth, Time.deltaTime * recoveryRate);
        }
    }

    public override void OnDamaged(DamageData damage)
    {
        base.OnDamaged(damage);
        currentHealth -= damage.amount;
    }

    public override void OnKilled(DamageData damage)
    {
        base.OnKilled(damage);
        currentHealth = 0f;
        SFXOneShotters.PlayDeathSFX(shouter ? shouter.transform.position : transform.position,
            shouter?.transform);
    }
}
