/*
 * Keeps a floating health bar over each non-player actor. It listens to actor spawn, kill, pool
 * and player-marking events, keeps one ActorTracker per actor, and updates every tracker each
 * LateUpdate. A tracker instantiates a tag from tagPrefab under the manager and places it from the
 * actor's upper-chest bone in canvas units 1080 high. It fills the tag from current over max
 * health and flashes a damage bar after hits. Trackers read the prefab, parent and flash timing
 * from the static Instance set in Awake, so the manager must have woken before any tracker is
 * built.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HealthTagManager : MonoBehaviour
{
	private static HealthTagManager Instance;
	
	public GameObject tagPrefab;
	
	public float damageFlashSpeed = 30f;
	public float damageFlashTime = 1f;
	
	public List<ActorTracker> trackers = new List<ActorTracker>();

	/// <summary>
	/// Screen width over height, captured once in Start. Tag positions use it to scale viewport x
	/// into canvas units.
	/// </summary>
	private static float aspectRatio;

	public void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		aspectRatio = (float)Screen.width / Screen.height;
	}

	void OnDestroy()
	{
	}

	#region Event handlers
	void OnEnable()
	{
		Actor.OnActorSpawned += OnActorSpawned;
		Actor.OnActorKilled += OnActorKilled;
		Actor.OnActorPooled += OnActorPooled;
		Actor.OnActorMarkedAsPlayer += OnActorMarkedAsPlayer;
	}

	void OnDisable()
	{
		Actor.OnActorSpawned -= OnActorSpawned;
		Actor.OnActorKilled -= OnActorKilled;
		Actor.OnActorPooled -= OnActorPooled;
		Actor.OnActorMarkedAsPlayer -= OnActorMarkedAsPlayer;
	}
	#endregion

	void LateUpdate()
	{
		foreach(ActorTracker tracker in trackers)
		{
			tracker.Update();
		}
		// Trackers of actors destroyed without a kill or pool event were released in Update.
		trackers.RemoveAll(tracker => tracker.actor == null);
	}

	#region Actors tracking
	void OnActorSpawned(Actor actor)
	{
		// A repeated spawn event for the same actor does not create a second tag.
		if(HasTracker(actor))
			return;
		trackers.Add(new ActorTracker(actor));
	}

	void OnActorKilled(Actor actor, DamageData damage)
	{
		if(!TryGetTracker(actor, out ActorTracker tracker))
			return;
		// Release unsubscribes from damage and destroys the tag before the tracker leaves the
		// list.
		tracker.Release();
		trackers.Remove(tracker);
	}

	void OnActorPooled(Actor actor)
	{
		if(!TryGetTracker(actor, out ActorTracker tracker))
			return;
		tracker.Release();
		trackers.Remove(tracker);
	}

	void OnActorMarkedAsPlayer(Actor actor, bool isPlayer)
	{
		if(!TryGetTracker(actor, out ActorTracker tracker))
			return;

		// Player actors keep their tracker, but it is disabled, which parks the tag off-screen.
		tracker.enabled = !isPlayer;
	}

	bool HasTracker(Actor actor)
	{
		for(int i = 0; i < trackers.Count; i++)
			if(trackers[i].actor == actor)
				return true;
		return false;
	}

	bool TryGetTracker(Actor actor, out ActorTracker tracker)
	{
		tracker = null;
		for(int i = 0; i < trackers.Count; i++)
			if(trackers[i].actor == actor)
				{
					tracker = trackers[i];
					return true;
				}
		return false;
	}

	ActorTracker GetTracker(Actor actor)
	{
		for(int i = 0; i < trackers.Count; i++) 
			if(trackers[i].actor == actor)
				return trackers[i]; 
		return null;
	}

	ActorTracker AddTracker(Actor actor)
	{
		ActorTracker tracker = new ActorTracker(actor);
		tracker.Update();
		trackers.Add(tracker);
		return tracker;
	}
	#endregion

	[Serializable]
	public class ActorTracker
	{
		public Actor actor;
		public ActorHealthTag healthTag;
		RectTransform transform;
		/// <summary>
		/// lastDamage is the time of the latest hit, recentDamage the damage summed since the flash
		/// began, and recentDamageStart the health before the first hit of that burst.
		/// </summary>
		float lastDamage;
		float recentDamage;
		float recentDamageStart;
		public bool enabled;

		public ActorTracker(Actor actor)
		{
			this.actor = actor;
			// The tag is parented to the manager's transform, so its anchored position is set in
			// the manager's canvas space.
			this.healthTag = UnityEngine.Object.Instantiate(Instance.tagPrefab, Vector3.zero, Quaternion.identity, Instance.transform).GetComponent<ActorHealthTag>();

			actor.health.onDamageReceived += OnDamageReceived;

			this.transform = (RectTransform)healthTag.transform;

			enabled = !actor.isPlayer;
		}

		public void Release()
		{
			actor.health.onDamageReceived -= OnDamageReceived;
			UnityEngine.Object.Destroy(healthTag.gameObject);
		}

		public void Update()
		{
			if(actor == null)
			{
				Release();
				return;
			}

			UpdatePosition();

			// Disabled trackers still run UpdatePosition, which moves their tag out of view.
			if(!enabled)
				return;

			if(recentDamage > 0)
				DamageAnim();

			healthTag.filler.fillAmount = actor.health.currentHealth / actor.health.maxHealth;
		}

		void UpdatePosition()
		{
			if(Camera.main == null)
				return;
				
			var vpPosition = Camera.main.WorldToViewportPoint(actor.anim.GetBonePosition(HumanBodyBones.UpperChest) + Vector3.up * 0.5f);
			// Viewport coordinates run 0 to 1. On a 16:9 screen, a point at (0.5, 0.5) maps to
			// (960, 540).
			var position = new Vector2(vpPosition.x * 1080f * aspectRatio, vpPosition.y * 1080f);
			
			// Points behind the camera (negative z) and disabled trackers are moved 200 units
			// below the anchor.
			if(vpPosition.z < 0 || !enabled)
			{
				transform.anchoredPosition = -Vector2.up*200f;
			}
			else
			{
				transform.anchoredPosition = position;
			}
		}

		void DamageAnim()
		{
			float time = (Time.time - lastDamage);
			// The flash ends once damageFlashTime has passed since the latest hit, not the first.
			// Clearing recentDamage starts a new burst on the next hit.
			if(time > Instance.damageFlashTime)
			{
				recentDamage = 0;
				healthTag.damage.fillAmount = 0;
				return;
			}

			// Alpha is the square root of the remaining fraction. With damageFlashTime 1, at 0.75
			// s after a hit t is 0.25 and alpha is 0.5.
			float t = 1f - Mathf.Clamp01(time / Instance.damageFlashTime);
			healthTag.damageColor.color = new Color(1f,1f,1f, MathF.Pow(t, 0.5f));
		}
		
		void OnDamageReceived(DamageData damageData)
		{
			// Only the first hit of a burst records the health before it. With max 100 and a
			// 20-point first hit, the damage bar sits at full while the filler drops to 0.8; later
			// hits within the window only extend the flash.
			if(recentDamage == 0)
			{
				recentDamageStart = actor.health.currentHealth + damageData.amount;
				healthTag.damage.fillAmount =  recentDamageStart / actor.health.maxHealth;
			}
			lastDamage = Time.time;
			recentDamage += damageData.amount;
		}
	}
}
