/*
 * Holds four stats with default base values. Whenever an ability's stack count changes, it
 * rebuilds only maxHealth's mod lists from all current abilities and recomputes it.
 */
using UnityEngine;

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
        // Rebuilt from every ability's current stacks. RemoveAbility reports a drop to 0 before it
        // removes the entry, so such an entry is skipped.
        maxHealth.ClearMods();
        foreach (var pair in actor.abilities.list)
        {
            int stacks = pair.Value;
            if (stacks <= 0)
                continue;
            foreach (var effect in pair.Key.effects)
            {
                // stacks is declared inside the loop, so each lambda keeps its own ability's
                // count.
                if (effect is IMaxHealthFlatMod flatMod)
                    maxHealth.flatMods.Add(input => flatMod.ApplyFlat(input, stacks));
                if (effect is IMaxHealthScaleMod scaleMod)
                    maxHealth.scaleMods.Add(input => scaleMod.ApplyScale(input, stacks));
            }
        }
        maxHealth.Update();
    }
}
