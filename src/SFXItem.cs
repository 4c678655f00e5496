/*
 * Asset that names the prefab to spawn for one sound effect.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SFXItem", menuName = "Scriptable Objects/SFXItem")]
public class SFXItem : ScriptableObject
{
    public GameObject prefab;
}
