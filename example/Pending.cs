// Placeholders until the actor prefab and the game-mode scenes are built.
using UnityEngine;

static partial class Scenes
{
    public static AnimationInfo animationInfo = ScriptableObject.CreateInstance<AnimationInfo>();
    static void TestMission() { }
    static void SlapFest() { }
    static void Survival() { }
    static void Freeroam() { }
}
