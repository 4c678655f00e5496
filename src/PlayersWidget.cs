/*
 * Shows a player card, parented under cardHolder, for each spawned actor that is not the player.
 * Cards come from a local queue of released ones, or from the object pooler when the queue is
 * empty. An actor that is pooled or killed releases its card back to the queue. Subscriptions are
 * made in Awake and removed in OnDestroy, so actors are still tracked while the widget is
 * disabled.
 */
using System.Collections;
using System.Collections.Generic;
using ELRITRA.PoolingSystem;
using UnityEngine;

public class PlayersWidget : MonoBehaviour
{
    public GameObject cardPrefab;
    public Transform cardHolder;

    Queue<SlapFestPlayerCard> inactive = new Queue<SlapFestPlayerCard>();
    Dictionary<Actor, SlapFestPlayerCard> cards = new Dictionary<Actor, SlapFestPlayerCard>();

    void Awake()
    {
        Actor.OnActorSpawned += OnActorSpawned;
        Actor.OnActorPooled += OnActorPooled;

        Actor.OnActorKilled += OnActorKilled;
    }

    void OnDestroy()
    {
        Actor.OnActorSpawned -= OnActorSpawned;
        Actor.OnActorPooled -= OnActorPooled;

        Actor.OnActorKilled -= OnActorKilled;
    }

    void OnActorSpawned(Actor actor)
    {
        if (actor.isPlayer) { return; }

        SlapFestPlayerCard card = GetPlayerCard();
        // Add throws if an actor spawns again while it still holds a card.
        cards.Add(actor, card);

        card.AssignTarget(actor);
    }

    void OnActorPooled(Actor actor)
    {
        if (actor.isPlayer) { return; }

        if (!cards.TryGetValue(actor, out var card))
        {
            return;
        }

        card.AssignTarget(null);
        inactive.Enqueue(card);
        cards.Remove(actor);
    }

    void OnActorKilled(Actor victim, DamageData damage)
    {
        if (victim.isPlayer) { return; }

        // Killing and pooling both release the card; the lookup turns whichever comes second into
        // a no-op.
        if (!cards.TryGetValue(victim, out var card))
        {
            return;
        }

        card.AssignTarget(null);
        inactive.Enqueue(card);
        cards.Remove(victim);
    }

    SlapFestPlayerCard GetPlayerCard()
    {
        SlapFestPlayerCard card = null;
        if (inactive.Count > 0)
        {
            card = inactive.Dequeue();
        }
        else
        {
            card = ObjectPooler.GetFromPool(cardPrefab, cardHolder.position, cardHolder.rotation, cardHolder).GetComponent<SlapFestPlayerCard>();
        }
        return card;
    }
}
