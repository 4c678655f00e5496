/*
 * Serializable data struct, editable inline in the Inspector, pairing an attack name and two
 * timing values with two named animations and their Vector3 offsets.
 */
using System;
using UnityEngine;


[Serializable]
public struct TakedownAnimationConfig
{
    public string attackName;

    [Space]
    public float animationLength;
    public float targetMatchTime;

    [Header("Reverser animation")]
    public string reversalNameA;
    public Vector3 offsetA;

    [Header("Attacker animation")]
    public string reversalNameB;
    public Vector3 offsetB;
}
