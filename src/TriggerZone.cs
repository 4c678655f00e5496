using UnityEngine;
using UnityEngine.Events;
using ELRITRA.Utils;

/// <summary>
/// Disables itself when player enters.
/// </summary>
public class TriggerZone : MonoBehaviour
{
    public UnityEvent OnPlayerEntered;
    [EditorReadOnly] public bool entered = false;

    private void OnTriggerEnter(Collider other)
    {
        // Get actor
        Actor actor = other.GetComponentInParent<Actor>();

        // Check if it's the player
        if (actor == null) { return; }
        if (!actor.isPlayer) { return; }

        // Disable self
        gameObject.SetActive(false);
        entered = true;
        OnPlayerEntered?.Invoke();
    }
}
