/*
 * Keeps inactive instances of one prefab under a pool transform and hands them out on request.
 * Only free objects are held: dictObjects maps instance ID to object and freeList orders those
 * IDs. Spawn removes an entry from both, and a returned object is added to both.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Framework
{
    public class ObjectPool
    {
        private int mMaxSize;
        private int mInitCount;
        private string mPoolName;
        private Transform mPoolTransform;
        private GameObject mPoolObjectPrefab;
        private Dictionary<int, GameObject> dictObjects = new Dictionary<int, GameObject>();
        private List<int> freeList = new List<int>();

        public ObjectPool(string poolName, GameObject poolObjectPrefab, int initCount, int maxSize, Transform pool)
        {
            mPoolName = poolName;
            mInitCount = initCount;
            mMaxSize = maxSize;
            mPoolTransform = pool;
            mPoolObjectPrefab = poolObjectPrefab;
            for (int i = 0; i < initCount; ++i)
            {
                PushObjectToPool(CreateNewObject());
            }
        }

        /// <summary>
        /// An object already in the pool is ignored, so returning it twice does not list it twice;
        /// pooled objects are deactivated and reparented without keeping their world position.
        /// </summary>
        private void PushObjectToPool(GameObject go)
        {
            int instanceID = go.GetInstanceID();
            GameObject retGo;
            if (!dictObjects.TryGetValue(instanceID, out retGo))
            {
                freeList.Add(instanceID);
                dictObjects.Add(instanceID, go);
                go.SetActive(false);
                go.transform.SetParent(mPoolTransform, false);
            }
        }

        private GameObject CreateNewObject()
        {
            return GameObject.Instantiate(mPoolObjectPrefab);
        }

        /// <summary>
        /// Takes the most recently pooled object, creating one when the pool is empty; the object
        /// is returned still inactive, so the caller must activate it.
        /// </summary>
        public GameObject Spawn()
        {
            int freeCount = freeList.Count;
            if (freeCount == 0)
            {
                PushObjectToPool(CreateNewObject());
                freeCount += 1;
            }
            int instanceID = freeList[freeCount - 1];
            GameObject retGo;

            if (dictObjects.TryGetValue(instanceID, out retGo)) //将对象从字典和free列表移除
            {
                freeList.RemoveAt(freeCount - 1);
                dictObjects.Remove(instanceID);
            }
            else
            {
                freeList.RemoveAt(freeCount - 1);
            }
            return retGo;
        }

        /// <summary>
        /// A name mismatch only logs an error and leaves the object outside the pool.
        /// </summary>
        public void ReturnObject(string pool, GameObject po)
        {
            if (mPoolName.Equals(pool))
            {
                PushObjectToPool(po);
            }
            else
            {
                Debug.LogError("ReturnObjectToPool Error:" + mPoolName);
            }
        }
    }
}
