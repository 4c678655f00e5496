/*
 * Defines ability assets as a label plus a list of effect objects. Effects are serialized by
 * reference, so subclasses such as the flat max-health bonus keep their own fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "AbilityData", menuName = "Scriptable Objects/AbilityData")]
public class AbilityData : ScriptableObject
{
    public string label;

    [SerializeReference]
    public List<AbilityEffect> effects;
    private void OnEnable()
    {
        // A blank label takes the asset name, and a missing list becomes empty, so readers never
        // meet a null list.
        if (string.IsNullOrEmpty(label))
        {
            label = name;
        }

        if (effects == null)
        {
            effects = new List<AbilityEffect>();
        }
    }
}

[Serializable]
public class AbilityEffect
{

}

[Serializable]
public class MaxHealthEnchanceAbility : AbilityEffect, IMaxHealthFlatMod
{
    public float amount;

    public float ApplyFlat(float input, int stackCount)
    {
        // Adds amount once per stack: amount 10, 3 stacks and input 100 give 130.
        return input + amount * stackCount;
    }
}
