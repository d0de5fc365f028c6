using System.Collections.Generic;
using UnityEngine;

namespace Framework
{
    public enum SceneData
    {
        Home,
        Game,
        View,
    }

    /// <summary>
    /// Bridge to the phone's native side. It keeps the latest scene data of each kind, which a
    /// crash report carries.
    /// </summary>
    public static class NativeCall
    {
        private static GameObject bridge_;
        private static Dictionary<SceneData, string> sceneData_ = new Dictionary<SceneData, string>();

        public static void Create(GameObject go)
        {
            if (bridge_ == null)
            {
                bridge_ = go;
                Extension.Logger.LogDebug("Native bridge on " + go.name);
            }
        }

        public static void AddSceneData(SceneData type, string name)
        {
            sceneData_[type] = name;
            Extension.Logger.LogDebug("Scene data " + type + ": " + name);
        }
    }
}
