/*
 * Describes one attack: its name, its clip, the attacks that may follow it, and a ready timing
 * that is 0.75 by default.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AttackItem", menuName = "Scriptable Objects/AttackItem")]
public class AttackItem : ScriptableObject
{
    public string attackName;
    public AnimationClip animation;
    public AttackItem[] nextMoves;
    public float nextAttackReadyTiming = 0.75f;
}
