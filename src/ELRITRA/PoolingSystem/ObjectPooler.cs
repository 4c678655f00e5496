/*
 * Recycles GameObjects per prefab instead of destroying them, through a static dictionary of idle
 * instances and a static list of handed-out ones. GetFromPool reuses the oldest idle instance or
 * instantiates a new one. It tags the object with a PrefabReference, calls OnObjectSpawned on
 * every pooling-namespace IPoolable in it, then activates it. ReturnToPool runs the same steps in
 * reverse, using the PrefabReference to find the right list. A live ObjectPooler must exist first:
 * getting and returning do nothing while instance is null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ELRITRA.PoolingSystem
{
    /// <summary>
    /// An order of -1000 runs this Awake ahead of default-order scripts, so instance is already set
    /// when their Awake or Start asks the pool for objects.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    public class ObjectPooler : MonoBehaviour
    {
        /// <summary>
        /// The first pooler to wake up; later ones destroy themselves. It supplies the list
        /// capacity and the parent transform for returned objects.
        /// </summary>
        public static ObjectPooler instance;
        /// <summary>
        /// Only the starting capacity of each new per-prefab list; lists still grow past it.
        /// </summary>
        [SerializeField] int defaultCapacity = 10;
        /// <summary>
        /// Keyed by the prefab asset, not by instances. Each value holds idle instances, either
        /// returned ones or ones added by RegisterObject.
        /// </summary>
        static Dictionary<GameObject, List<GameObject>> pool;
        /// <summary>
        /// Objects handed out and not yet returned. PoolEverything and DestroyActiveObjects work
        /// from this list.
        /// </summary>
        static readonly List<GameObject> activeObjects = new();

        /// <summary>
        /// Resets all static state when the runtime initializes, so the pool and the list start
        /// empty even if statics survived from a previous run.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
        static void OnLoad()
        {
            instance = null;
            pool = new();
            activeObjects.Clear();
        }

        protected virtual void Awake()
        {
            // A second pooler destroys its own GameObject, and the first one stays as instance.
            if (instance != null)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
        }

        /// <summary>
        /// Convenience overloads fill in the defaults: origin, identity rotation and no parent.
        /// </summary>
        public static GameObject GetFromPool(GameObject prefab)
        {
            return GetFromPool(prefab, Vector3.zero, Quaternion.identity, null);
        }

        public static GameObject GetFromPool(GameObject prefab, Transform parent)
        {
            return GetFromPool(prefab, Vector3.zero, Quaternion.identity, parent);
        }

        public static GameObject GetFromPool(GameObject prefab, Vector3 position)
        {
            return GetFromPool(prefab, position, Quaternion.identity, null);
        }


        public static GameObject GetFromPool(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            return GetFromPool(prefab, position, rotation, null);
        }

        public static GameObject GetFromPool(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent)
        {
            // With no pooler, nothing is created and callers get null.
            if (instance == null)
            {
                return null;
            }
            // The first request for a prefab creates its list, so ReturnToPool can later index
            // pool by that prefab.
            if (!pool.TryGetValue(prefab, out var list))
            {
                list = new List<GameObject>(instance.defaultCapacity);
                pool.Add(prefab, list);
            }

            GameObject gameObject;
            if (list.Count == 0)
            {
                gameObject = Instantiate(prefab, position, rotation, parent);
            }
            else
            {
                // Takes from the front while returns append at the back, so idle objects are
                // reused oldest first. RemoveAt(0) shifts the remaining entries.
                gameObject = list[0];
                list.RemoveAt(0);
                gameObject.transform.SetParent(parent);
                // SetParent(null) would leave the object in the pooler's scene, so it is moved
                // into the active scene instead.
                if (gameObject.transform.parent == null)
                {
                    SceneManager.MoveGameObjectToScene(gameObject, SceneManager.GetActiveScene());
                }
                // Set after reparenting and in world space, so the requested pose holds whatever
                // parent was given.
                gameObject.transform.SetPositionAndRotation(position, rotation);
            }
            activeObjects.Add(gameObject);

            // Objects from Instantiate or RegisterObject have no PrefabReference yet. Without one,
            // ReturnToPool would destroy them instead of pooling them.
            if (!gameObject.TryGetComponent(out PrefabReference prefabReference))
            {
                prefabReference = gameObject.AddComponent<PrefabReference>();
                prefabReference.prefab = prefab;
            }

            // The true argument includes inactive children, so nested poolables are notified even
            // though the root is still disabled. Inside this namespace, IPoolable means
            // ELRITRA.PoolingSystem.IPoolable, not the global one.
            foreach (var poolable in gameObject.GetComponentsInChildren<IPoolable>(true))
            {
                poolable.OnObjectSpawned();
            }
            // Activation comes after the OnObjectSpawned calls, so a reused object runs those
            // callbacks while still inactive.
            gameObject.SetActive(true);
            return gameObject;
        }


        /// <summary>
        /// Same as GetFromPool, except that a fresh instance comes from InstantiateAsync. In that
        /// case onInstantiated fires once loading completes; for a reused object it fires
        /// immediately. With no pooler, the callback is never called.
        /// </summary>
        public static void GetFromPoolAsync(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent, System.Action<GameObject> onInstantiated)
        {
            if (instance == null)
            {
                return;
            }
            if (!pool.TryGetValue(prefab, out var list))
            {
                list = new List<GameObject>(instance.defaultCapacity);
                pool.Add(prefab, list);
            }

            if (list.Count == 0)
            {
                var asyncInstantiation = InstantiateAsync(prefab, parent, position, rotation);
                asyncInstantiation.completed += ao =>
                {
                    // Result holds the created instances; only one is requested, so index 0 is the
                    // object.
                    var asyncGameObject = asyncInstantiation.Result[0];
                    activeObjects.Add(asyncGameObject);

                    if (!asyncGameObject.TryGetComponent(out PrefabReference prefabReference))
                    {
                        prefabReference = asyncGameObject.AddComponent<PrefabReference>();
                        prefabReference.prefab = prefab;
                    }

                    foreach (var poolable in asyncGameObject.GetComponentsInChildren<IPoolable>(true))
                    {
                        poolable.OnObjectSpawned();
                    }
                    asyncGameObject.SetActive(true);
                    onInstantiated?.Invoke(asyncGameObject);
                };
            }
            else
            {
                var gameObject = list[0];
                list.RemoveAt(0);
                gameObject.transform.SetParent(parent);
                if (gameObject.transform.parent == null)
                {
                    SceneManager.MoveGameObjectToScene(gameObject, SceneManager.GetActiveScene());
                }
                gameObject.transform.SetPositionAndRotation(position, rotation);
                activeObjects.Add(gameObject);

                if (!gameObject.TryGetComponent(out PrefabReference prefabReference))
                {
                    prefabReference = gameObject.AddComponent<PrefabReference>();
                    prefabReference.prefab = prefab;
                }

                foreach (var poolable in gameObject.GetComponentsInChildren<IPoolable>(true))
                {
                    poolable.OnObjectSpawned();
                }
                gameObject.SetActive(true);
                onInstantiated?.Invoke(gameObject);
            }
            
        }

        /// <summary>
        /// Adds an existing object as idle without reparenting or deactivating it. An object
        /// already in the list is ignored.
        /// </summary>
        public static void RegisterObject(GameObject prefab, GameObject obj)
        {
            if (!pool.TryGetValue(prefab, out var list))
            {
                list = new List<GameObject>(instance.defaultCapacity);
                pool.Add(prefab, list);
            }
            if (list.Contains(obj))
            {
                return;
            }
            list.Add(obj);
        }

        public static void RegisterObjects(GameObject prefab, GameObject[] obj)
        {
            if (!pool.TryGetValue(prefab, out var list))
            {
                list = new List<GameObject>(instance.defaultCapacity);
                pool.Add(prefab, list);
            }
            // Each element is checked against the list separately, so duplicates inside obj are
            // added once.
            for (int i = 0; i < obj.Length; i++)
            {
                if (list.Contains(obj[i]))
                {
                    continue;
                }
                list.Add(obj[i]);
            }
        }


        public static void ReturnToPool(GameObject gameObject)
        {
            if (instance == null)
            {
                return;
            }
            // Objects that never passed through GetFromPool carry no PrefabReference and are
            // destroyed rather than pooled.
            if (!gameObject.TryGetComponent(out PrefabReference prefabReference))
            {
                Destroy(gameObject);
                return;
            }

            // An object missing from activeObjects is still pooled; the mismatch is only logged.
            if (activeObjects.Contains(gameObject))
            {
                activeObjects.Remove(gameObject);
            }
            else
            {
                Debug.LogError($"List of active objects dont have '{gameObject}'");
            }

            var list = pool[prefabReference.prefab];
            list.Add(gameObject);

            // OnObjectPooled runs while the object is still active and still under its current
            // parent.
            foreach (var poolable in gameObject.GetComponentsInChildren<IPoolable>(true))
            {
                poolable.OnObjectPooled();
            }

            gameObject.transform.SetParent(instance.transform);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Walks backwards because each ReturnToPool removes its entry. With three entries, indexes
        /// 2, 1 and 0 each still point at an unvisited object.
        /// </summary>
        public static void PoolEverything()
        {
            for (int i = activeObjects.Count - 1; i >= 0; i--)
            {
                ReturnToPool(activeObjects[i]);
            }
        }

        /// <summary>
        /// Destroyed entries leave activeObjects.
        /// </summary>
        public static void DestroyActiveObjects()
        {
            for (int i = activeObjects.Count - 1; i >= 0; i--)
            {
                // Destroy is deferred to the end of the frame. Idle instances in pool are left
                // untouched.
                Destroy(activeObjects[i]);
            }
            activeObjects.Clear();
        }
    }
}
