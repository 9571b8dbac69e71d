using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps instances of one prefab under this object and hands out an inactive one instead of making
/// a new object each time; the user activates it, and deactivating it returns it. The pool grows
/// when every instance is in use. Set up in the inspector it fills itself on waking; added from
/// code it is filled by CreatePool.
/// </summary>
public class ObjectPool : MonoBehaviour
{
    [SerializeField] private GameObject _prefab;
    [SerializeField] private int _initialSize = 5;

    private readonly List<GameObject> _pooled = new List<GameObject>();

    private void Awake()
    {
        if (_prefab != null)
        {
            CreatePool(_initialSize, _prefab);
        }
    }

    public void CreatePool(int size, GameObject prefab)
    {
        _prefab = prefab;
        for (int i = 0; i < size; i++)
        {
            AddInstance();
        }
    }

    /// <summary>
    /// An inactive instance, or null when the pool has no prefab.
    /// </summary>
    public GameObject GetPooledObject()
    {
        _pooled.RemoveAll(pooled => pooled == null);
        foreach (GameObject pooled in _pooled)
        {
            if (!pooled.activeSelf)
            {
                return pooled;
            }
        }

        return _prefab != null ? AddInstance() : null;
    }

    private GameObject AddInstance()
    {
        GameObject instance = Instantiate(_prefab, transform);
        instance.SetActive(false);
        _pooled.Add(instance);
        return instance;
    }
}
