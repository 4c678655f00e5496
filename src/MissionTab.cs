using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The current objective under a header. Show and Hide return the fade to yield on.
/// </summary>
public class MissionTab : AnimatedPopupWindow
{
    public static MissionTab instance;

    public Text labelHeader;
    public Text labelObjective;

    public float fadeDuration = 0.25f;

    protected override void Awake()
    {
        base.Awake();

        instance = this;
        gameObject.SetActive(false);
    }

    public static IEnumerator Show(string header, string objective)
    {
        instance.canvasGroup.alpha = 0;
        instance.gameObject.SetActive(true);
        instance.labelHeader.text = header;
        instance.labelObjective.text = objective;
        return instance.ShowAnimation(instance.fadeDuration);
    }

    public static IEnumerator Hide()
    {
        return instance.HideAnimation(instance.fadeDuration);
    }
}
