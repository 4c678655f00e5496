using System.Collections;
using ELRITRA.Extensions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Single subtitle line: a speaker and what they say. Each static call returns the coroutine
/// to yield on, which ends when its fade, or the whole roll, is done.
/// </summary>
public class SubtitlePanel : AnimatedPopupWindow
{
    public static SubtitlePanel instance;

    public Text labelSpeaker;
    public Text labelText;
    /// <summary>
    /// "Space to go on" prompt, shown under a subtitle that stays until the player presses Space.
    /// </summary>
    public GameObject continueHint;

    public float fadeDuration = 0.25f;
    /// <summary>
    /// Scaled seconds a rolled subtitle stays fully shown before it fades out by itself.
    /// </summary>
    public float rollDuration = 3f;

    protected override void Awake()
    {
        base.Awake();

        instance = this;
        gameObject.SetActive(false);
    }

    public static IEnumerator Show(Color speakerColor, string speaker, string text, bool waitsForSpace)
    {
        instance.SetSubtitle(speakerColor, speaker, text, waitsForSpace);
        return instance.ShowAnimation(instance.fadeDuration);
    }

    public static IEnumerator Hide()
    {
        return instance.HideAnimation(instance.fadeDuration);
    }

    public static IEnumerator Roll(Color speakerColor, string speaker, string text)
    {
        instance.SetSubtitle(speakerColor, speaker, text, false);
        return instance.RollAnimation();
    }

    void SetSubtitle(Color speakerColor, string speaker, string text, bool waitsForSpace)
    {
        // Every subtitle fades in from invisible, so the yield always lasts the fade and a single
        // Space press cannot skip the next line too.
        canvasGroup.alpha = 0;
        gameObject.SetActive(true);
        labelSpeaker.color = speakerColor;
        labelSpeaker.text = speaker;
        labelText.text = text;
        continueHint.SetActive(waitsForSpace);
    }

    IEnumerator RollAnimation()
    {
        yield return ShowAnimation(fadeDuration);
        yield return rollDuration.GetScaledYield();
        yield return HideAnimation(fadeDuration);
    }
}
