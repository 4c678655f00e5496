/*
 * Contract pairing a Vector3 interactPosition property with a parameterless Interact method.
 */
using UnityEngine;

public interface IInteractable
{
    Vector3 interactPosition { get; }

    void Interact();
}
