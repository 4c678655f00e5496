/*
 * Fades the required CanvasGroup in or out through coroutines that subclasses start, using
 * unscaled time, and deactivates the object once hidden.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Base class for fade in and fade out popups.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class AnimatedPopupWindow : MonoBehaviour
{
    protected CanvasGroup canvasGroup;
    protected virtual void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    protected IEnumerator ShowAnimation(float fadeDuration)
    {
        while (canvasGroup.alpha < 1)
        {
            // Each frame adds a fraction of a full fade, so 0 to 1 takes fadeDuration seconds: 0.5
            // at 60fps gives about 0.033 per frame.
            canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, 1, Time.unscaledDeltaTime / fadeDuration);
            yield return null;
        }
    }

    protected IEnumerator HideAnimation(float fadeDuration)
    {
        // Hiding always restarts from fully opaque.
        canvasGroup.alpha = 1;
        while (canvasGroup.alpha > 0)
        {
            canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, 0, Time.unscaledDeltaTime / fadeDuration);
            yield return null;
        }

        gameObject.SetActive(false);
    }
}
