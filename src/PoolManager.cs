/*
 * Keeps a static list of copies for each prefab. Spawn hands out the first inactive copy or
 * instantiates a new one, and Despawn deactivates a copy and moves it under one lazily created
 * pool object. Copies can reset themselves through the OnSpawn and OnDespawn messages.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Util
{
    /// <summary>
    /// Reuses inactive copies of prefabs. Despawned copies wait, inactive, under the pool's own object.
    /// </summary>
    public class PoolManager : MonoBehaviour
    {
        private static PoolManager _instance;
        private static readonly Dictionary<GameObject, List<GameObject>> copies = new Dictionary<GameObject, List<GameObject>>();

        private static PoolManager Pool
        {
            get
            {
                // The pool object is created on first use.
                if (_instance == null)
                    _instance = new GameObject("PoolManager").AddComponent<PoolManager>();
                return _instance;
            }
        }

        public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            List<GameObject> list;
            if (!copies.TryGetValue(prefab, out list))
                copies[prefab] = list = new List<GameObject>();

            // Destroyed copies are dropped first, so the search below never returns one.
            list.RemoveAll(c => c == null);
            // A copy is free whenever it is inactive, so a copy deactivated by other code is
            // handed out again too.
            var go = list.Find(c => !c.activeSelf);
            if (go == null)
            {
                go = Instantiate(prefab, position, rotation);
                list.Add(go);
            }
            go.transform.position = position;
            go.transform.rotation = rotation;
            // Spawn does not reparent the copy, so a reused copy stays under the pool object.
            go.SetActive(true);
            go.SendMessage("OnSpawn", SendMessageOptions.DontRequireReceiver);
            return go;
        }

        public static void Despawn(GameObject go)
        {
            // A null or already inactive object is left alone, so despawning twice sends OnDespawn
            // only once.
            if (go == null || !go.activeSelf)
                return;

            go.SendMessage("OnDespawn", SendMessageOptions.DontRequireReceiver);
            go.SetActive(false);
            // Kept under the pool, so destroying the former parent leaves the copy alive.
            go.transform.SetParent(Pool.transform);
        }

        public static void Despawn(GameObject go, float delay)
        {
            // The wait runs as a coroutine on the pool object, not on the copy, so it is not bound
            // to the copy's own object.
            Pool.StartCoroutine(DespawnLater(go, delay));
        }

        private static IEnumerator DespawnLater(GameObject go, float delay)
        {
            yield return new WaitForSeconds(delay);
            Despawn(go);
        }
    }
}
