/*
 * A single popup that shows a header, a message and a confirm button, plus a cancel button when
 * cancel text is given. When a button is pressed, the callback stored for it runs. Every static
 * Show overload forwards to ShowInternal on the one instance, which fills the labels, fades in
 * through the base class animation when a duration is given, and records the callbacks. A pressed
 * button runs its callback once, clears it, and hides the window at once.
 */
using UnityEngine;
using UnityEngine.UI;
using ELRITRA.Utils;

public class MessageWindow : AnimatedPopupWindow
{
    public static MessageWindow instance;

    public Text labelHeader;
    public Text labelInfo;
    public Button buttonConfirm;
    Text labelConfirm;
    public Button buttonCancel;
    Text labelCancel;

    Callback confirmAction;
    Callback cancelAction;

    protected override void Awake()
    {
        base.Awake();

        instance = this;

        buttonConfirm.onClick.AddListener(OnConfirm);
        buttonCancel.onClick.AddListener(OnCancel);

        // The button labels are fetched while the object is still active, then it starts hidden.
        labelConfirm = buttonConfirm.GetComponentInChildren<Text>();
        labelCancel = buttonCancel.GetComponentInChildren<Text>();

        gameObject.SetActive(false);
    }

    void OnConfirm()
    {
        confirmAction?.Invoke();
        confirmAction = null;

        HideInternal();
    }

    void OnCancel()
    {
        cancelAction?.Invoke();
        cancelAction = null;

        HideInternal();
    }

    /// <summary>
    /// Without cancel text the cancel button stays hidden, and confirming only closes the window.
    /// </summary>
    public static void Show(string header, string info, string confirmText)
    {
        instance.ShowInternal(
            header, info,
            confirmText, null,
            "", null
        );
    }

    public static void Show(string header, string info, string confirmText, float fadeDuration)
    {
        instance.ShowInternal(
            header, info,
            confirmText, null,
            "", null,
            fadeDuration
        );
    }

    public static void Show(string header, string info, string confirmText, Callback confirmAction)
    {
        instance.ShowInternal(
            header, info,
            confirmText, confirmAction,
            "", null
        );
    }

    public static void Show(string header, string info, string confirmText, Callback confirmAction, float fadeDuration)
    {
        instance.ShowInternal(
            header, info,
            confirmText, confirmAction,
            "", null,
            fadeDuration
        );
    }

    /// <summary>
    /// This is the fullest overload; the shorter ones pass empty cancel text and null callbacks.
    /// </summary>
    public static void Show(string header, string info, string confirmText, Callback confirmAction, string cancelText = "", Callback cancelAction = null, float fadeDuration = 0f)
    {
        instance.ShowInternal(
            header, info,
            confirmText, confirmAction,
            cancelText, cancelAction,
            fadeDuration
        );
    }

    void ShowInternal(string header, string info, string confirmText, Callback confirmAction, string cancelText = "", Callback cancelAction = null, float fadeDuration = 0f)
    {
        // Alpha is zeroed before activation so that a fading window starts fully transparent.
        canvasGroup.alpha = 0f;
        gameObject.SetActive(true);

        labelHeader.text = header;
        labelInfo.text = info;
        labelConfirm.text = confirmText;

        // Null or empty cancel text hides the cancel button, and its label is only written when
        // the button is shown.
        buttonCancel.gameObject.SetActive(!string.IsNullOrEmpty(cancelText));
        if (buttonCancel.gameObject.activeSelf)
        {
            labelCancel.text = cancelText;
        }

        // A duration of zero or less shows the window fully opaque straight away.
        if (fadeDuration > 0f)
        {
            StartCoroutine(ShowAnimation(fadeDuration));
        }
        else
        {
            canvasGroup.alpha = 1f;
        }

        // Each Show replaces both callbacks, so an earlier unanswered message loses its actions.
        this.confirmAction = confirmAction;
        this.cancelAction = cancelAction;
    }

    public static void Hide(float fadeDuration = 0f)
    {
        instance.HideInternal(fadeDuration);
    }

    /// <summary>
    /// A positive duration hands the hide to the base class HideAnimation coroutine instead of
    /// deactivating here; button presses pass no duration and hide at once.
    /// </summary>
    void HideInternal(float fadeDuration = 0f)
    {
        if (fadeDuration > 0f)
        {
            StartCoroutine(HideAnimation(fadeDuration));
            return;
        }

        gameObject.SetActive(false);
    }
}
