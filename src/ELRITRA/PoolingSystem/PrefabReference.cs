/*
 * Component recording which prefab an instance came from, so ObjectPooler can find its pool list.
 */
using UnityEngine;

namespace ELRITRA.PoolingSystem
{
    public class PrefabReference : MonoBehaviour
    {
        public GameObject prefab;
    }
}
