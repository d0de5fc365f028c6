/*
 * Keeps named object pools and routes spawn and recycle requests to them by name. All pools share
 * one container transform, created on first use as a child of this manager and passed to each
 * ObjectPool it creates. Spawn and Recycle look a pool up by name and log, rather than throw, when
 * the name is unknown.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Framework
{
    /// <summary>
    /// 对象池管理器
    /// </summary>
    public class PoolManager : ManagerBase
    {
        // 容器
        Transform _gameObjectPoolContainer;
        // 池子组
        Dictionary<string, ObjectPool> _objectPools = new Dictionary<string, ObjectPool>();

        /// <summary>
        /// Lazily creates an "ObjectPool" GameObject under this manager at unit scale and zero
        /// local position; a destroyed container compares equal to null in Unity, so it would be
        /// created again.
        /// </summary>
        Transform GameObjectPoolContainer
        {
            get
            {
                if (_gameObjectPoolContainer == null)
                {
                    GameObject containerGo = new GameObject("ObjectPool");
                    containerGo.transform.SetParent(transform);
                    containerGo.transform.localScale = Vector3.one;
                    containerGo.transform.localPosition = Vector3.zero;
                    _gameObjectPoolContainer = containerGo.transform;
                }

                return _gameObjectPoolContainer;
            }
        }

        public ObjectPool CreatePool(string poolName, int initSize, int maxSize, GameObject prefab)
        {
            ObjectPool pool = new ObjectPool(poolName, prefab, initSize, maxSize, GameObjectPoolContainer);
            // Assigning through the indexer replaces any pool already registered under that name
            // instead of throwing; the old pool is no longer reachable here.
            _objectPools[poolName] = pool;
            return pool;
        }

        /// <summary>
        /// Returns null for an unknown name.
        /// </summary>
        public ObjectPool GetPool(string poolName)
        {
            if (_objectPools.ContainsKey(poolName))
            {
                return _objectPools[poolName];
            }

            return null;
        }

        public GameObject Spawn(string poolName)
        {
            GameObject spawnedObj = null;
            if (_objectPools.ContainsKey(poolName))
            {
                ObjectPool pool = _objectPools[poolName];
                // ObjectPool.Spawn grows an empty pool, so null here means no instance could be
                // made; an unknown pool name is logged as an error below.
                spawnedObj = pool.Spawn();
                if (spawnedObj == null)
                {
                    Debug.LogWarning("No object available in pool: " + poolName);
                }
            }
            else
            {
                Debug.LogError("Invalid pool name: " + poolName);
            }

            // Null both for an unknown name and for a pool that returned nothing.
            return spawnedObj;
        }

        public void Recycle(string poolName, GameObject go)
        {
            // For an unknown name only a warning is logged; the object is neither pooled nor
            // destroyed.
            if (_objectPools.ContainsKey(poolName))
            {
                ObjectPool pool = _objectPools[poolName];
                // The pool name is passed along with the object.
                pool.ReturnObject(poolName, go);
            }
            else
                Debug.LogWarning("No pool with name: " + poolName);
        }
    }
}
