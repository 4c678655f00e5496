/*
 * Stacks the active ScoreItem children downward by setting each one's wantedOffset.y, which the
 * item then eases toward. Horizontal layout is left untouched.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActionListLayout : LayoutGroup
{
	public float spacing;

	public override void CalculateLayoutInputVertical()
	{
	}

	public override void SetLayoutHorizontal()
	{
	}

	public override void SetLayoutVertical()
	{
		var childs = GetComponentsInChildren<ScoreItem>();
		float yOffset = 0;

		for(int i = 0; i < childs.Length; i++) 
		{
			if(childs[i].gameObject.activeSelf)
			{
				// An exiting item keeps its slot only until it has slid more than half its width.
				// After that, the items below close the gap while it leaves.
				if((childs[i].state != ScoreItem.State.exit || Mathf.Abs(childs[i].rectTransform.anchoredPosition.x) <= Mathf.Abs(childs[i].rectTransform.sizeDelta.x * 0.5f)))
				{
					// With padding.top 10, heights 30 and spacing 5, successive items get -10,
					// then -45.
					childs[i].wantedOffset.y = -(yOffset + padding.top);
					yOffset += childs[i].rectTransform.sizeDelta.y + spacing;
				}
			}
		}
	}
}
