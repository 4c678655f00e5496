/*
 * Hinged door with two states. Lock freezes the rigidbody at its starting rotation, and Unlock
 * hands the door back to physics.
 */
using ELRITRA.Utils;
using UnityEngine;

public class Door : MonoBehaviour
{
    Rigidbody body;
    Quaternion lockedRotation;

    void Awake() {
        body = GetComponent<Rigidbody>();
        // Captured once here, so Lock always snaps back to the scene's starting rotation.
        lockedRotation = transform.rotation;
    }

    [EditorMethodButton]
    public void Lock() {
        transform.rotation = lockedRotation;
        body.isKinematic = true;
    }

    [EditorMethodButton]
    public void Unlock() {
        body.isKinematic = false;
        // Wakes the body so a sleeping rigidbody reacts to forces at once.
        body.WakeUp();
    }
}
