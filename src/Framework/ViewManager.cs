/*
 * Opens, creates and closes UI views built from prefabs loaded through ResMgr, parented under the
 * objects tagged CameraScene and CameraTips. OpenSceneView and OpenTipsView record the view with
 * NativeCall and start a coroutine that reuses an existing child of the same name or instantiates
 * the prefab over several frames, adds a LuaBehaviour if missing and then passes the view to the
 * Lua callback. CreateView does the creation synchronously without LuaBehaviour or callback. The
 * class also toggles the scene camera and its UI event mask and maps local points to screen
 * positions through the tips camera's Camera.
 */
using System;
using System.Collections;
using UnityEngine;
using LuaInterface;

namespace Framework
{
    /// <summary>
    /// 界面管理器
    /// </summary>
    public class ViewManager : ManagerBase
    {
        private Transform _scenes;
        private Transform _tips;

        public ViewManager()
        {

        }

        /// <summary>
        /// Found by tag on first use and cached; while no object has the tag it stays null and is
        /// searched for again on the next access.
        /// </summary>
        private Transform Scenes
        {
            get
            {
                if (_scenes == null)
                {
                    GameObject go = GameObject.FindWithTag("CameraScene");
                    if (go != null)
                    {
                        _scenes = go.transform;
                    }
                }

                return _scenes;
            }
        }

        private Transform Tips
        {
            get
            {
                if (_tips == null)
                {
                    GameObject go = GameObject.FindWithTag("CameraTips");
                    if (go != null)
                    {
                        _tips = go.transform;
                    }
                }

                return _tips;
            }
        }

        /// <summary>
        /// 创建场景界面
        /// </summary>
        public void OpenSceneView(string name, LuaFunction func = null)
        {
            NativeCall.AddSceneData(SceneData.View, name);
            StartCoroutine(OnCreateView(name, Scenes, func));
        }

        /// <summary>
        /// 创建tips
        /// </summary>
        public void OpenTipsView(string name, LuaFunction func = null)
        {
            NativeCall.AddSceneData(SceneData.View, name);
            StartCoroutine(OnCreateView(name, Tips, func));
        }

        /// <summary>
        /// 创建界面
        /// </summary>
        IEnumerator OnCreateView(string name, Transform parent, LuaFunction func = null)
        {
            // A view already under the parent with this name is reused: the callback gets it at
            // once and nothing is loaded.
            Transform child = parent.Find(name);
            if (child != null)
            {
                if (func != null)
                {
                    func.Call(child.gameObject);
                    func.Dispose();
                }
                yield break;
            }
            // Yields to the end of the frame before loading, after loading and after setup, so the
            // callback never runs in the frame of the request.
            yield return new WaitForEndOfFrame();
            GameObject prefab = ServiceBehaviour.ResMgr.GetPrefab(name);
            yield return new WaitForEndOfFrame();
            // A missing prefab ends the coroutine quietly: the callback never runs and is disposed.
            if (prefab == null)
            {
                if (func != null)
                    func.Dispose();
                yield break;
            }
            GameObject go = GameObject.Instantiate(prefab) as GameObject;
            go.name = name;
            // Assigning transform.parent keeps the world transform, so local scale and position
            // are reset right after.
            go.transform.parent = parent;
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
                // The callback is disposed after its single call, so a LuaFunction serves one open
                // only.
                func.Dispose();
            }
            Extension.Logger.LogDebug("Create View:" + name);
        }

        public GameObject CreateView(string name, GameObject parent)
        {
            // Any failure, such as Instantiate throwing on a null prefab, is logged and gives
            // null.
            try
            {
                NativeCall.AddSceneData(SceneData.View, name);
                GameObject prefab = ServiceBehaviour.ResMgr.GetPrefab(name);
                GameObject go = GameObject.Instantiate(prefab) as GameObject;
                go.name = name;
                go.transform.parent = parent.transform;
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;
                // Unlike OnCreateView this also zeroes local rotation, and it adds no
                // LuaBehaviour.
                go.transform.localEulerAngles = Vector3.zero;
                return go;
            }
            catch (Exception ex)
            {
                Extension.Logger.LogError("Cannot load:" + name + ", msg:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 释放界面
        /// </summary>
        public void CloseView(GameObject go, bool isDestroy)
        {
            if (go == null)
            {
                return;
            }
            // False only hides the view, so a later open with the same name finds and reuses it.
            if (isDestroy)
            {
                GameObject.Destroy(go);
            }
            else
            {
                go.SetActive(false);
            }
        }

        /// <summary>
        /// 设置场景主相机是否激活
        /// </summary>
        public void SetCameraActive(bool active)
        {
            // Only the Camera component is toggled; the GameObject stays active.
            Camera camera = Scenes.GetComponent<Camera>();
            camera.enabled = active;
        }

        public void SetEventReceiver(bool active)
        {
            UICamera camera = Scenes.GetComponent<UICamera>();

            if (active)
            {
                // 1 << 5 = 32, a mask with only layer 5 set, so only objects on layer 5 receive
                // events.
                camera.eventReceiverMask = 1 << 5;
            }
            else
            {
                // Mask 0 stops every layer from receiving events until SetEventMask restores the
                // layer 5 mask.
                camera.eventReceiverMask = 0;
                // 将来跳转场景的过渡界面需要接收事件，所以暂时是2.5秒
                StartCoroutine(SetEventMask());
            }
        }

        IEnumerator SetEventMask()
        {
            // WaitForSeconds counts scaled time, so the delay lengthens when Time.timeScale is
            // below 1.
            yield return new WaitForSeconds(2.5f);
            UICamera camera = Scenes.GetComponent<UICamera>();
            camera.eventReceiverMask = 1 << 5;
        }

        public Vector3 GetScreenPosition(GameObject go, Vector3 localPos)
        {
            // localPos is in go's local space; it is turned into world space and projected by the
            // tips camera into pixels, with z as distance from that camera.
            Vector3 point = go.transform.TransformPoint(localPos);
            Camera camera = Tips.GetComponent<Camera>();

            return camera.WorldToScreenPoint(point);
        }
    }
}
