/*
 * Loads mini-games and views from prefabs under the object tagged Game, and wraps PoolManager for
 * pooled objects. EnterGame loads the scene at build index 1 additively, makes it active and
 * instantiates the named prefab, making sure it carries a LuaBehaviour. It then calls the Lua
 * callback with the object and switches the camera off through ViewManager. ExitGame undoes the
 * camera, sleep and scene changes. Lua callbacks are disposed right after their single call.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using Extension;
using LuaInterface;
using DG.Tweening;

namespace Framework
{
    public class GameManager : ManagerBase
    {
        private Transform gameContainer_;

        private Transform gameView
        {
            get
            {
                // The tag search runs only while nothing is cached, so a container destroyed along
                // with an unloaded scene is looked up again.
                if (gameContainer_ == null)
                {
                    GameObject go = GameObject.FindWithTag("Game");
                    if (go != null)
                    {
                        gameContainer_ = go.transform;
                    }
                }

                return gameContainer_;
            }
        }

        public void EnterGame(string name, LuaFunction func = null)
        {
            NativeCall.AddSceneData(SceneData.Game, name);
            // Keeps the screen awake for the whole game; ExitGame restores the system setting.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            StartCoroutine(OnEnterGame(name, func));
            NumberFormatter.ClearScene();
        }

        IEnumerator OnEnterGame(string name, LuaFunction func = null)
        {
            //加载场景
            var sceneAsync = SceneManager.LoadSceneAsync(1, LoadSceneMode.Additive);
            yield return sceneAsync;
            //加载小游戏
            SceneManager.SetActiveScene(SceneManager.GetSceneAt(1));

            GameObject prefab = ResMgr.GetPrefab(name);
            // With no prefab the coroutine stops after the scene is loaded and active: no object
            // is created, the callback isn't called and the camera stays on.
            if (prefab == null)
            {
                yield break;
            }

            yield return new WaitForEndOfFrame();
            GameObject go = Instantiate(prefab) as GameObject;
            go.name = name;
            // Assigning transform.parent keeps the world position, so local scale and position are
            // reset afterwards.
            go.transform.parent = gameView;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;

            if (go.GetComponent<LuaBehaviour>() == null)
            {
                go.AddComponent<LuaBehaviour>();
            }

            if (func != null)
            {
                func.Call(go);
                func.Dispose();
            }

            ViewMgr.SetCameraActive(false);
        }

        public void ExitGame()
        {
            ViewMgr.SetCameraActive(true);
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            // Index 1 matches the scene EnterGame loaded; the unload is asynchronous and not
            // awaited.
            SceneManager.UnloadSceneAsync(1);
            NumberFormatter.ClearScene();
        }

        public void CreateView(string name, LuaFunction func = null)
        {
            NativeCall.AddSceneData(SceneData.View, name);
            StartCoroutine(OnCreateView(name, func));
        }

        IEnumerator OnCreateView(string name, LuaFunction func = null)
        {
            //判断UI是否已经创建
            Transform child = gameView.Find(name);
            // An existing child with the same name is reused: it is handed to the callback and
            // nothing new is created, so view names must be unique under the container.
            if (child != null)
            {
                if (func != null)
                {
                    func.Call(child.gameObject);
                    func.Dispose();
                }
                yield break;
            }

            yield return new WaitForEndOfFrame();
            GameObject prefab = ResMgr.GetPrefab(name);
            yield return new WaitForEndOfFrame();

            if (prefab == null)
            {
                yield break;
            }

            GameObject go = Instantiate(prefab) as GameObject;
            go.name = name;
            go.transform.parent = gameView;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;

            if (go.GetComponent<LuaBehaviour>() == null)
            {
                go.AddComponent<LuaBehaviour>();
            }

            yield return new WaitForEndOfFrame();

            if (func != null)
            {
                func.Call(go);
                func.Dispose();
            }

            Extension.Logger.LogDebug("Create View:" + name);
        }

        public void ReleaseObject(GameObject go, bool isDestroy)
        {
            // With isDestroy false the object is only hidden and stays in the hierarchy.
            if (go != null)
            {
                if (isDestroy)
                {
                    Destroy(go);
                }
                else
                {
                    go.SetActive(false);
                }
            }
        }

        public void CreatePool(string poolName, int initSize, int maxSize, string assetName)
        {
            GameObject prefab = ResMgr.LoadAsset<GameObject>(assetName);
            PoolMgr.CreatePool(poolName, initSize, maxSize, prefab);
        }

        public GameObject SpawnFromPool(string poolName, GameObject parent)
        {
            // Parent, local position, scale and rotation are reset on every spawn so a pooled
            // object carries nothing over from its last use; parent must not be null.
            GameObject go = PoolMgr.Spawn(poolName);
            go.transform.SetParent(parent.transform);
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.transform.localEulerAngles = Vector3.zero;
            go.SetActive(true);

            return go;
        }

        public void ReturnToPool(string poolName, GameObject go)
        {
            // Killing the DOTween tweens on the transform first keeps a running tween from moving
            // the object once it is pooled or respawned.
            go.transform.DOKill();
            PoolMgr.Recycle(poolName, go);
        }
    }
}
