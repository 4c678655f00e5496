/*
 * Interactable that locks all of its doors in Start. On interaction it unlocks them and
 * deactivates its own GameObject, so it can be used once.
 */
using UnityEngine;

public class DoorLock : MonoBehaviour, IInteractable
{
    public Door[] doors;

    public Vector3 interactPosition => transform.position;

    void Start() {
        foreach (Door door in doors) {
            door.Lock();
        }
    }

    public void Interact() {
        foreach (Door door in doors) {
            door.Unlock();
        }

        gameObject.SetActive(false);
    }
}
