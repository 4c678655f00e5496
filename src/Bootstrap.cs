/*
 * Before the first scene loads, clones the SYSTEMS prefab from Resources, keeps it across scene
 * loads, and sets the shared AnimationInfo asset.
 */
using UnityEngine;

public class Bootstrap
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void Initialize()
    {
        GameObject prefab = Resources.Load<GameObject>("SYSTEMS");
        Object o = Object.Instantiate(prefab);
        // Copying the prefab name drops Unity's "(Clone)" suffix from the instance.
        o.name = prefab.name;
        Object.DontDestroyOnLoad(o);

        AnimationInfo.instance = Resources.Load<AnimationInfo>("AnimationInfo");
    }
}
