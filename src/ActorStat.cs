/*
 * Holds a stat value computed as (baseValue + flat) * scale. Flat mods are chained starting from 0
 * and scale mods starting from 1, e.g. base 100, one flat +20 and one ×1.5 gives 180. currentValue
 * stays 0 until Update runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class ActorStat
{
    public float baseValue, currentValue;

    public List<AbilityApplication> flatMods = new List<AbilityApplication>();
    public List<AbilityApplication> scaleMods = new List<AbilityApplication>();

    public Func<float, float> flatModAction;
    public Action scaleModAction;

    public delegate float AbilityApplication(float input);

    public ActorStat(float baseValue)
    {
        this.baseValue = baseValue;
    }

    public void ClearMods()
    {
        flatMods.Clear(); scaleMods.Clear();
    }

    public void Update()
    {
        float flat = 0;
        float scale = 1;

        foreach (var item in flatMods)
        {
            flat = item.Invoke(flat);
        }

        foreach (var item in scaleMods)
        {
            scale = item.Invoke(scale);
        }

        currentValue = (baseValue + flat) * scale;
    }
}
