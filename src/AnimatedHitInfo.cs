/*
 * Stores a hit as a direction and a humanoid bone; the direction is renormalized to unit length
 * whenever the asset is edited.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AnimatedHitInfo", menuName = "Scriptable Objects/AnimatedHitInfo")]
public class AnimatedHitInfo : ScriptableObject
{
    public Vector3 direction;
    public HumanBodyBones hitBone;

    private void OnValidate()
    {
        direction = direction.normalized;
    }
}
