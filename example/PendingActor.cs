// Placeholder until the actor prefab and the AnimationInfo asset are built (example/Actors.cs).
using UnityEngine;

static partial class Scenes
{
    public static AnimationInfo animationInfo = ScriptableObject.CreateInstance<AnimationInfo>();
}
