/*
 * Holds the images of one health tag and raises onPooled when the pooling system returns it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ActorHealthTag : MonoBehaviour, ELRITRA.PoolingSystem.IPoolable
{
	public Image filler;
	public Image damage;
	public Image damageColor;

	public event Action onPooled;

	public void OnObjectPooled()
	{
		onPooled?.Invoke();
	}

	public void OnObjectSpawned()
	{
	}
}
