/*
 * Contract that maps a float input and an integer stack count to a float.
 */
using UnityEngine;

public interface IMaxHealthFlatMod
{
    float ApplyFlat(float input, int stackCount);
}
