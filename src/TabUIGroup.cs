/*
 * Tab strip where each button shows its matching page, hides the others, and makes the chosen
 * button non-interactable. Awake selects tab 0.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class TabUIGroup : MonoBehaviour
{
	public Button[] tabs;
	public GameObject[] pages;

	void Awake()
	{
		for(int i = 0; i < tabs.Length; i++)
		{
			// Copied so each lambda captures its own index rather than the loop variable.
			int id = i;
			tabs[i].onClick.AddListener(() => OnTabClicked(id));
		}

		OnTabClicked(0);
	}

	void OnEnable()
	{
		for(int i = 0; i < tabs.Length; i++)
		{
			int id = i;
			tabs[i].onClick.AddListener(() => OnTabClicked(id));
		}
	}

	void OnDisable()
	{
		for(int i = 0; i < tabs.Length; i++)
		{
			tabs[i].onClick.RemoveAllListeners();
		}
	}

	public void OnTabClicked(int id)
	{
		// Ids outside the tab range throw. Pages at or past tabs.Length are never shown.
		if(id < 0 || id >= tabs.Length)
			throw new IndexOutOfRangeException($"id is out of range [0-{tabs.Length-1}]");

		for(int i = 0; i < tabs.Length; i++)
		{
			tabs[i].interactable = i != id;
		}

		for(int i = 0; i < pages.Length; i++)
		{
			pages[i].SetActive(i == id);
		}
	}
}
