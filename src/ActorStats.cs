using UnityEngine;

/// <summary>
/// Holds the actor's modifiable stats; the array lists the same instances as the fields.
/// </summary>
public class ActorStats : ActorComponent
{
    [Header("Stats")]
    public ActorStat maxHealth = new ActorStat(100);
    public ActorStat damage = new ActorStat(20);
    public ActorStat moveSpeed = new ActorStat(1);
    public ActorStat attackSpeed = new ActorStat(1);

    private ActorStat[] stats;

    private void Awake()
    {
        stats = new ActorStat[] { maxHealth, damage, moveSpeed, attackSpeed };

        actor.abilities.onAbilityStackChange += OnAbilityStackChange;
    }

    private void OnDestroy()
    {
        actor.abilities.onAbilityStackChange -= OnAbilityStackChange;
    }

    private void OnAbilityStackChange(AbilityData ability, int lastStack, int newStack)
    {

    }
}
