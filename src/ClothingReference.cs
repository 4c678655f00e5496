/*
 * Names the slot a clothing prefab fills and the prefab to clone.
 */
using UnityEngine;

public class ClothingReference : MonoBehaviour
{
    public ClothingSlot slot;
    public GameObject prefab;
}
