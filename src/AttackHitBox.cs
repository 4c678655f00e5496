/*
 * Plain data holder describing a hit volume around a transform.
 */
using UnityEngine;

public class AttackHitBox
{
    public Transform transform;
    public float radius;
    public float length;
    public Vector3 attackVector;
}
