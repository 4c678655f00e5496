/*
 * Asset holding the named GUI styles that DebugManager indexes by name hash.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DebugSettings", menuName = "Scriptable Objects/DebugSettings")]
public class DebugSettings : ScriptableObject
{
    public GUIStyle[] guiStyles;
}
