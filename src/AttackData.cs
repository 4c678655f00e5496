/*
 * ScriptableObject asset holding one attack's settings: direction, height, reach, offsets, clip,
 * attacking bone, reaction name and physics push data. CreateAssetMenu adds it to the Create menu.
 * It has no logic, so other code gives the fields their meaning.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AttackData", menuName = "Scriptable Objects/AttackData")]
public class AttackData : ScriptableObject
{
    [Space]
    public Vector3 hitDirection;
    public float hitHeight;
    public float hitReach;

    [Space]
    public float angleOffset;
    public float distanceOffset;

    [Space]
    public AnimationClip hitAnimation;
    public HumanBodyBones attackingBone;
    public string hitReaction;

    [Header("Physics")]
    public Vector3 hitVector;
    public float hitForce;
    public HumanBodyBones[] ragdollPushList;

    [Space]
    public bool takedownEnd;
}
