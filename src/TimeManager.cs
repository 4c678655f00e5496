using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ELRITRA.Extensions;

/// <summary>
/// Controls <see cref="Time"/> class.
/// </summary>
public class TimeManager : MonoBehaviour
{
    private static TimeManager Instance;

    public float fixedTimestep = 0.01f;

    public static float currentScale = 1f;

    Coroutine scaleProcess;

    //Private methods



    void Awake()
    {
        // If there is an instance, and it's not me, delete myself.
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
    }
    IEnumerator ChangeScaleProcess(float duration)
    {
        yield return CoroutineExtensions.GetUnscaledYield(duration);
        // Always restores scale 1, not the scale in effect before the change.
        UpdateScale(1f);
    }


    //Static methods
    public static void ChangeScale(float targetScale, float duration)
    {
        if (Instance == null)
        {
            throw new System.NullReferenceException("TimeManager not instanced");
        }

        // Each call replaces the reset timer of the one before, so scale returns to 1 when the last
        // change ends.
        UpdateScale(targetScale);
        if (Instance.scaleProcess != null)
        {
            Instance.StopCoroutine(Instance.scaleProcess);
        }
        Instance.scaleProcess = Instance.StartCoroutine(Instance.ChangeScaleProcess(duration));
    }
    public static void UpdateScale(float scale)
    {
        Time.timeScale = scale;
        // Physics step scales with time; e.g. 0.01 at scale .1 gives 0.001. Falls back to 0.02
        // with no instance.
        Time.fixedDeltaTime = (Instance?.fixedTimestep ?? 0.02f) * scale;
    }
}
