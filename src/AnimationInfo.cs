using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stores attack & animator information.
/// </summary>
[CreateAssetMenu(fileName = "AnimationInfo", menuName = "Scriptable Objects/AnimationInfo")]
public class AnimationInfo : ScriptableObject
{
    public static AnimationInfo instance;

    public List<string> blockableAttacks = new List<string>();
    public List<TakedownAnimationConfig> reversals = new List<TakedownAnimationConfig>();

    /// <summary>
    /// Animation triggers that can be reflected.
    /// </summary>
    public static List<string> blocks => instance?.blockableAttacks;
    /// <summary>
    /// Animation states can parry.
    /// </summary>
    public static List<TakedownAnimationConfig> parryList => instance?.reversals;
}
