/*
 * Value type carrying one hit into ActorHealth.ApplyDamage, which rescales amount on its own copy
 * before raising events.
 */
using ELRITRA;
using UnityEngine;

[System.Serializable]
public struct DamageData
{
    public float amount;
    public Vector3 point;
    public Vector3 direction;
    public BodyBone hitBone;
    public Actor attacker;
    public bool playReaction;
    public bool isParryHit;
    public AttackData attackData;

    public override string ToString()
    {
        return $"(amount:{amount}, attacker:{attacker})";
    }
}
