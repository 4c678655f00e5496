/*
 * Holds the clothing catalog as a scene singleton; baseItems is indexed by the integer value of
 * ClothingSlot, so its order must follow that enum.
 */
using System.Collections.Generic;
using UnityEngine;

public class ClothingManager : MonoBehaviour
{
    static ClothingManager m_instance;
    /// <summary>
    /// Searches for the manager, inactive ones included, if it is accessed before Awake has run.
    /// </summary>
    public static ClothingManager instance => m_instance ?? (m_instance = FindAnyObjectByType<ClothingManager>(FindObjectsInactive.Include));

    public ClothingData[] baseItems;
    public List<ClothingData> clothes = new List<ClothingData>();
    public List<GameObject> accessories = new List<GameObject>();

    private void Awake()
    {
        m_instance = this;
    }

    public static ClothingData GetBaseItem(ClothingSlot slot) => instance.baseItems[(int)slot];
}
