/*
 * Counts stacks of each ability asset held by one actor and reports every change as ability, old
 * count and new count. All counts reset when the actor spawns from the pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AbilityExecutor : ActorComponent
{
    public Dictionary<AbilityData, int> list = new Dictionary<AbilityData, int>();
    public event Action<AbilityData, int, int> onAbilityStackChange;

    public override void OnActorSpawned()
    {
        base.OnActorSpawned();
        list.Clear();
    }

    public void AddAbility(AbilityData ability)
    {
        if (list.TryGetValue(ability, out int current))
        {
            list[ability]++;
        }
        else
        {
            list.Add(ability, 1);
            // A new entry reports an old count of 0, so listeners see 0 to 1.
            current = 0;
        }
        onAbilityStackChange?.Invoke(ability, current, list[ability]);
    }

    public void RemoveAbility(AbilityData ability)
    {
        if (!list.ContainsKey(ability))
            return;

        // The post-decrement returns the count before removal. The event fires before a count of
        // zero removes the key.
        int oldValue = list[ability]--;
        onAbilityStackChange?.Invoke(ability, oldValue, list[ability]);

        if (list[ability] <= 0)
        {
            list.Remove(ability);
        }
    }

    public void ClearList()
    {
        list.Clear();
    }
}
