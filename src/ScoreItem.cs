/*
 * One score row that slides in from the right, holds its slot, then slides back out and
 * deactivates. Each LateUpdate eases offset toward wantedOffset and eases the scale back to one.
 * The state machine enter, show, exit, hidden sets the x target, while ActionListLayout sets the y
 * target.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreItem : MonoBehaviour
{
	public Image background;
	public Text label;

	public float animationSpeed = 8f;
	public float blinkSpeed = 4f;

	[HideInInspector]
	public string action;
	[HideInInspector]
	public int count;
	[HideInInspector]
	public int score;
	[HideInInspector]
	public float lastUpdate;

	public enum State
	{
		enter,
		show,
		exit,
		hidden,
	}
	
	RectTransform m_rectTransform;

	/// <summary>
	/// Cached on first use.
	/// </summary>
	public RectTransform rectTransform => m_rectTransform ?? (m_rectTransform = transform as RectTransform);
	public State state = State.hidden;
	public Vector2 offset;
	public Vector2 wantedOffset;

	void OnEnable()
	{
	}

	void LateUpdate()
	{
		rectTransform.localScale = Vector3.Lerp(rectTransform.localScale, Vector3.one, Time.deltaTime * blinkSpeed);

		offset = Vector2.Lerp(offset, wantedOffset, Time.deltaTime * animationSpeed);
		rectTransform.anchoredPosition = offset;

		switch(state)
		{
			case State.enter:
			{
				wantedOffset.x = 0;

				// Entry finishes once within 4 units of zero; x then snaps to exactly 0.
				if(offset.x > 4f)
					break;
				
				offset.x = 0;
				state = State.show;
				break;
			}

			case State.show:
			{
				rectTransform.anchoredPosition = offset;
				break;
			}

			case State.exit:
			{
				// The exit target is width plus 200 to the right, the same point Show starts from.
				// Within 4 units of it, the item hides and deactivates.
				wantedOffset.x = rectTransform.sizeDelta.x + 200f;
				
				if(offset.x < rectTransform.sizeDelta.x+200f - 4f)
					break;
				
				state = State.hidden;
				gameObject.SetActive(false);
				
				// The scale is reset so the next Show starts without a leftover pop.
				rectTransform.localScale = Vector3.one;
				break;
			}

			case State.hidden:
			{
				break;
			}

			default:
			break;
		}
	}

	public void Initialize(string actionName)
	{
		action = actionName;
		score = 0;
		// Called with zeros so the label shows the name with +0 and the row is sized before its
		// first real update.
		UpdateAction(0, 0);
	}

	public void Show()
	{
		offset.x = rectTransform.sizeDelta.x + 200f;
		rectTransform.anchoredPosition = offset;
		gameObject.SetActive(true);
		state = State.enter;
	}

	public void Hide()
	{
		state = State.exit;
	}

	public void UpdateAction(int count, int score)
	{
		// Score accumulates across calls while count is replaced. The label shows the running
		// total, and the scale pops to 1.2 and eases back.
		this.score += score;
		this.count = count;
		label.text = $"{action} +{this.score:N0}";
		lastUpdate = Time.time;

		// The width is the label's preferred width plus 20.
		rectTransform.sizeDelta = new Vector2(label.preferredWidth + 20, label.preferredHeight);
		rectTransform.localScale = Vector3.one * 1.2f;
		
		background.color = ColorSchemeManager.scheme.accent;
	}
}
