using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools instances of any number of prefabs: InstantiateObject hands back an inactive instance of
/// the prefab asked for when there is one, else makes a new one under this object. Deactivating an
/// instance returns it.
/// </summary>
public class ObjectPoolerDict : MonoBehaviour
{
    private readonly Dictionary<GameObject, List<GameObject>> _pools =
        new Dictionary<GameObject, List<GameObject>>();

    public GameObject InstantiateObject(GameObject prefab)
    {
        if (!_pools.TryGetValue(prefab, out List<GameObject> instances))
        {
            instances = new List<GameObject>();
            _pools[prefab] = instances;
        }

        instances.RemoveAll(instance => instance == null);
        foreach (GameObject instance in instances)
        {
            if (!instance.activeSelf)
            {
                return instance;
            }
        }

        GameObject created = Instantiate(prefab, transform);
        instances.Add(created);
        return created;
    }
}
