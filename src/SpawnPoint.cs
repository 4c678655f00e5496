using ELRITRA.PoolingSystem;
using UnityEngine;
using static ELRITRA.Debugging;

/// <summary>
/// Spawns prefab at self location.
/// </summary>
public class SpawnPoint : MonoBehaviour
{
    public GameObject prefab;
    /// <summary>
    /// Pooled rather than instantiated, so the object may be reused and keep earlier state.
    /// </summary>
    public virtual GameObject Spawn() => ObjectPooler.GetFromPool(prefab, transform.position, transform.rotation);
}
