/*
 * Waiting popup with header and info text, reached through the static instance stored in Awake.
 * Show and Hide either fade over the given duration using the base class animations or switch
 * instantly.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaitingWindow : AnimatedPopupWindow
{
	public static WaitingWindow instance;

	public Text labelHeader;
	public Text labelInfo;

	protected override void Awake()
	{
		base.Awake();

		instance = this;
		// Deactivated right after registering, so the popup stays invisible until Show.
		gameObject.SetActive(false);
	}

	public static void Show(string header, string info, float fadeDuration = 0)
	{
		instance.ShowInternal(header, info, fadeDuration);
	}

	void ShowInternal(string header, string info, float fadeDuration = 0)
	{
		// Starts transparent and fades in; with no fade duration it shows at once.
		canvasGroup.alpha = 0;
		gameObject.SetActive(true);
		labelHeader.text = header;
		labelInfo.text = info;

		if(fadeDuration > 0)
			StartCoroutine(ShowAnimation(fadeDuration));
		else
			canvasGroup.alpha = 1;
	}

	public static void Hide(float fadeDuration = 0)
	{
		instance.HideInternal(fadeDuration);
	}

	void HideInternal(float fadeDuration = 0)
	{
		// With no fade duration, the object is deactivated at once.
		if(fadeDuration > 0)
			StartCoroutine(HideAnimation(fadeDuration));
		else
			gameObject.SetActive(false);
	}
}
