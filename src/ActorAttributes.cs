/*
 * Per-actor tuning asset; recovery and attack speeds feed animator parameters every frame.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ActorAttributes", menuName = "Scriptable Objects/ActorAttributes")]
public class ActorAttributes : ScriptableObject
{
    public float maxHealth = 100f;
    public float recoverySpeed = 1f;
    public float attackSpeed = 1f;
}
