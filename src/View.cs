/*
 * Base for menu views that register with ViewManager on Awake and fade through a CanvasGroup. Show
 * and Hide stop any running fade before starting a new one, switch raycasting at once, and raise
 * the static opened or closed event. The Canvas is enabled before a fade in and disabled only
 * after a fade out completes.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


public abstract class View : MonoBehaviour
{
    protected Canvas canvas;
    protected CanvasGroup canvasGroup;
    protected GraphicRaycaster raycaster;
    protected Coroutine fadeAnim;

    public static event Action<View> onViewOpened;
    public static event Action<View> onViewClosed;

    protected virtual void Awake()
    {
        ViewManager.RegisterView(this);
        Initialize();
        // Hidden without animation so the view starts invisible right away.
        Hide(false);
    }

    public virtual void Initialize()
    {
        // The object needs Canvas, CanvasGroup and GraphicRaycaster components; the code uses
        // these fields without checks.
        canvas = GetComponent<Canvas>();
        canvasGroup = GetComponent<CanvasGroup>();
        raycaster = GetComponent<GraphicRaycaster>();

        canvasGroup.alpha = 0;
        canvas.enabled = false;
    }

    public virtual void Show() { Show(true); }

    public virtual void Show(bool animate)
    {
        Debug.Log($"{name}.Show(animate:{animate})");
        if(fadeAnim != null)
            StopCoroutine(fadeAnim);
        fadeAnim = StartCoroutine(FadeAnimation(0.1f, true, animate));
        raycaster.enabled = true;

        onViewOpened?.Invoke(this);
    }

    public virtual void Hide() { Hide(true); }

    public virtual void Hide(bool animate)
    {
        Debug.Log($"{name}.Hide(animate:{animate})");
        if(fadeAnim != null)
            StopCoroutine(fadeAnim);
        fadeAnim = StartCoroutine(FadeAnimation(0.1f, false, animate));
        raycaster.enabled = false;

        onViewClosed?.Invoke(this);
    }

    IEnumerator FadeAnimation(float time, bool show, bool animate)
    {
        if(show)
            canvas.enabled = true;

        int fadeTarget = show ? 1 : 0;

        if(animate)
        {
            // Stops when within one fixed unscaled step of the target; the exact target is then
            // set below.
            while(Mathf.Abs(canvasGroup.alpha - fadeTarget) > Time.fixedUnscaledDeltaTime)
            {
                // The step is unscaled delta over time, so a full fade takes about 0.1 s even with
                // time scale at zero.
                canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, fadeTarget, Time.unscaledDeltaTime / time);
                yield return null;
            }
        }

        canvasGroup.alpha = fadeTarget;
        if(!show)
            canvas.enabled = false;
        yield return null;
    }
}
