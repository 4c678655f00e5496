/*
 * Keeps a parry hint over each actor that is currently attacking the player. It follows the actor
 * marked as player and subscribes to that fighter's attacker-added and attacker-removed events.
 * Each added attacker gets a notification from the local queue of released ones, or a new one from
 * the object pooler under this transform when the queue is empty. Removed attackers, and all hints
 * when the followed player changes, go back to the queue rather than to the pooler, so
 * notifications are reused.
 */
using ELRITRA;
using ELRITRA.PoolingSystem;
using System.Collections.Generic;
using UnityEngine;

public class ParryWidget : MonoBehaviour
{
    public GameObject notificationPrefab;
    Queue<ParryNotification> inactive = new Queue<ParryNotification>();

    Dictionary<Actor, ParryNotification> notifications = new Dictionary<Actor, ParryNotification>();

    Actor player;

    void OnEnable()
    {
        // Picks up a player that was marked before this widget was enabled.
        if (Actor.PLAYER != null)
        {
            AssignWidgetTarget(Actor.PLAYER);
        }

        Actor.OnActorMarkedAsPlayer += OnActorMarkedAsPlayer;
    }

    void OnDisable()
    {
        Actor.OnActorMarkedAsPlayer -= OnActorMarkedAsPlayer;
        // Passing null unsubscribes from the current player and returns every hint to the queue.
        AssignWidgetTarget(null);
    }

    void LateUpdate()
    {

    }

    /// <summary>
    /// Follows the newly marked player; an unmarked one is only let go.
    /// </summary>
    void OnActorMarkedAsPlayer(Actor actor, bool isPlayer)
    {
        AssignWidgetTarget(isPlayer ? actor : null);
    }

    void AssignWidgetTarget(Actor actor)
    {
        if (player != null)
        {
            player.fighter.onActorAddedToAttackers -= OnActorAddedToAttackers;
            player.fighter.onActorRemovedFromAttackers -= OnActorRemovedFromAttackers;
        }

        // Hints of the attackers followed so far are put back in the queue.
        foreach (var notification in notifications.Values)
        {
            notification.AssignTarget(null);
            inactive.Enqueue(notification);
        }
        notifications.Clear();

        // A null actor subscribes to nothing; the previous player reference is kept.
        if (actor != null)
        {
            player = actor;
            player.fighter.onActorAddedToAttackers += OnActorAddedToAttackers;
            player.fighter.onActorRemovedFromAttackers += OnActorRemovedFromAttackers;
        }
    }

    void OnActorAddedToAttackers(Actor actor)
    {
        ParryNotification notification = null;
        if (inactive.Count > 0)
        {
            notification = inactive.Dequeue();
        }
        else
        {
            notification = ObjectPooler.GetFromPool(notificationPrefab, Vector3.zero, Quaternion.identity, transform).GetComponent<ParryNotification>();
        }

        notification.AssignTarget(actor);
        // Dictionary.Add throws if the same attacker is added twice without being removed in
        // between.
        notifications.Add(actor, notification);
    }

    void OnActorRemovedFromAttackers(Actor actor)
    {
        // Attackers that have no hint are ignored.
        if (!notifications.TryGetValue(actor, out var notification))
        {
            return;
        }

        notification.AssignTarget(null);
        notifications.Remove(actor);
        inactive.Enqueue(notification);
    }
}
