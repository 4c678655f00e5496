/*
 * Pairs a clothing reference with optional replacement materials for the worn clone.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ClothingData", menuName = "Scriptable Objects/ClothingData")]
public class ClothingData : ScriptableObject
{
    public ClothingReference reference;
    public Material[] materialOverride;
}
