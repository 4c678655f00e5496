/*
 * Shows the player's running total and one ScoreItem per action name. Score events for player
 * actors refresh the total from SlapFestGM and reuse or create that action's item. Items not
 * updated for hideItemDelay seconds are hidden and moved to the inactive list. Hidden items are
 * reused before new ones are taken from the object pool.
 */
using System.Collections.Generic;
using System.Linq;
using ELRITRA.PoolingSystem;
using UnityEngine;
using UnityEngine.UI;

public class SlapFestScoreWidget : MonoBehaviour
{
	public float hideItemDelay = 3f;

	public GameObject scoreItemPrefab;
	public Transform scoreItemsParent;
	
	[Space]
	public Text scoreLabel;

	List<ScoreItem> inactive = new List<ScoreItem>();
	Dictionary<string, ScoreItem> actions = new Dictionary<string, ScoreItem>();

	void Awake()
	{
		GameModeBase.OnScoreAdded += OnScoreAdded;
		scoreLabel.text = "0 pts";
	}

	private void OnDestroy()
	{
		GameModeBase.OnScoreAdded -= OnScoreAdded;
	}

	void LateUpdate()
	{
		scoreLabel.rectTransform.localScale = Vector3.Lerp(scoreLabel.rectTransform.localScale, Vector3.one, Time.deltaTime);

		// Keys are walked backward by index because HideScoreItem removes entries during the loop.
		for(int i = actions.Keys.Count-1; i >= 0; i--)
		{
			string name = actions.Keys.ElementAt(i);
			// With hideItemDelay 3, an item last updated at 10 s hides on the first frame after 13
			// s.
			if(actions[name].lastUpdate + hideItemDelay < Time.time)
				HideScoreItem(name);
		}
	}

	void OnScoreAdded(Actor actor, string actionName, int score)
	{
		if(!actor.isPlayer)
			return;
		scoreLabel.text = $"{SlapFestGM.actorScore[actor].totalScore:N0} pts";
		scoreLabel.rectTransform.localScale = Vector3.one * 1.25f;

		if(!actions.TryGetValue(actionName, out var item))
		{
			item = GetScoreItem();
			item.Initialize(actionName);
			item.Show();
			actions.Add(actionName, item);
		}

		// A new item starts at count 0, so its first event makes the count 1.
		item.UpdateAction(item.count+1, score);
	}

	private ScoreItem GetScoreItem()
	{
		ScoreItem item = null;

		if(inactive.Count > 0)
		{
			for(int j = 0; j < inactive.Count; j++)
			{
				// Only items that have finished sliding out are reused; ones still exiting stay in
				// the list.
				if(inactive[j].state == ScoreItem.State.hidden)
				{
					item = inactive[j];
					inactive.RemoveAt(j);
					break;
				}
			}
		}

		if(item == null)
		{
			item = ObjectPooler.GetFromPool(scoreItemPrefab, Vector3.zero, Quaternion.identity, scoreItemsParent).GetComponent<ScoreItem>();
			item.gameObject.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
		}
		// The last sibling goes to the bottom of the stack ActionListLayout builds from child
		// order.
		item.transform.SetAsLastSibling();
		return item;
	}

	void HideScoreItem(string action)
	{
		if(!actions.TryGetValue(action, out var item))
			return;
		
		inactive.Add(item);
		actions.Remove(action);
		item.Hide();
	}
}
