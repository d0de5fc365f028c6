/*
 * Loads assets from AssetBundles in the res folder under the app content path, using the bundle
 * manifest to resolve dependencies, and holds the localized string table. Initialize must run
 * first: it reads the manifest from the root "res" bundle and loads the language table for the
 * device language. Names are lower-cased and given a ".ass" suffix before use as bundle files.
 * LoadAsset goes through reference-counted bundles, and GetAsset and GetPrefab cache the results
 * by name, while language and audio loads open a bundle, take one asset and unload the bundle at
 * once.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using LuaInterface;

namespace Framework
{
    /// <summary>
    /// 资源管理器
    /// </summary>
    public class ResManager : ManagerBase
    {
        /// <summary>
        /// Root folder for bundle files, set in Initialize and ending in a slash.
        /// </summary>
        private string mBundleRoot;
        /// <summary>
        /// Source of dependency lists for every recursive load and unload; null until Initialize.
        /// </summary>
        private AssetBundleManifest mManifest;
        /// <summary>
        /// Open bundles keyed by normalized name; a key is in this map and in mBundleRefs together
        /// or in neither.
        /// </summary>
        private Dictionary<string, AssetBundle> mBundles = new Dictionary<string, AssetBundle>();
        private Dictionary<string, int> mBundleRefs = new Dictionary<string, int>();
        /// <summary>
        /// Maps original text to its translation.
        /// </summary>
        private Dictionary<string, string> mLanguages = new Dictionary<string, string>();
        /// <summary>
        /// Loaded assets keyed by the name as passed in, not the normalized bundle name.
        /// </summary>
        private Dictionary<string, UnityEngine.Object> mPrefabs = new Dictionary<string, UnityEngine.Object>();

        public ResManager()
        {

        }

        public void Initialize()
        {
            mBundleRoot = Extension.NumberFormatter.AppContentPath() + "res/";
            AssetBundle bundle = AssetBundle.LoadFromFile(mBundleRoot + "res");
            mManifest = bundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
            // Unload(false) closes the manifest bundle while keeping the loaded manifest object
            // usable.
            bundle.Unload(false);
            LoadLanguage(string.Format("language_{0}", Extension.DeviceInfo.GetLanguageCode()));
        }

        //判断是否存在资源包
        public bool HasBundle(string name)
        {
            // Example: "UI/Login" becomes "ui/login.ass" and is only checked on disk, not loaded.
            string lowerName = name.ToLower();
            if (!lowerName.EndsWith(".ass"))
            {
                lowerName += ".ass";
            }
            string path = mBundleRoot + lowerName;
            return File.Exists(path);
        }

        //根据AssetBundle名称载入资源

        private AssetBundle LoadBundle(string name)
        {
            string lowerName = name.ToLower();
            if (!lowerName.EndsWith(".ass"))
            {
                lowerName += ".ass";
            }
            LoadBundleRecursion(lowerName);
            // After the recursion the bundle is always in mBundles, added fresh or with its count
            // raised.
            return mBundles[lowerName];
        }

        //AssetBundle被依赖计数器加1
        private void LoadBundleRecursion(string bundleName)
        {
            // Dependencies load first and each gets its own reference count on every load, as
            // UnloadBundleRecursion releases them on every unload, so a bundle shared by two parents
            // has a count of 2 and survives until both release it.
            string[] deps = mManifest.GetAllDependencies(bundleName);
            for (int i = 0, depLen = deps.Length; i < depLen; ++i)
            {
                LoadBundleRecursion(deps[i]);
            }
            if (!mBundles.ContainsKey(bundleName))
            {
                string bundlePath = mBundleRoot + bundleName;
                AssetBundle bundle = AssetBundle.LoadFromFile(bundlePath);
                mBundles.Add(bundleName, bundle);
                mBundleRefs.Add(bundleName, 1);
            }
            else
                mBundleRefs[bundleName]++;
        }

        //根据AssetBundle名称对该AssetBundle被依赖计数器减1，当小于等于0，该AssetBundle对象可以卸载
        private void UnloadBundle(string name)
        {
            string lowerName = name.ToLower();
            if (!lowerName.EndsWith(".ass"))
            {
                lowerName += ".ass";
            }
            // Names never loaded are ignored, so an extra unload of an unknown bundle does
            // nothing.
            if (mBundleRefs.ContainsKey(lowerName))
            {
                UnloadBundleRecursion(lowerName);
            }
        }

        //AssetBundle被依赖计数器减1
        private void UnloadBundleRecursion(string bundleName)
        {
            // Dependencies are released first, mirroring LoadBundleRecursion, so each loses one
            // count per unload of its parent.
            string[] deps = mManifest.GetAllDependencies(bundleName);
            for (int i = 0, depLen = deps.Length; i < depLen; ++i)
            {
                UnloadBundleRecursion(deps[i]);
            }
            mBundleRefs[bundleName]--;
            // At 0 the bundle is unloaded with Unload(true), which also destroys objects loaded
            // from it, and both map entries are removed.
            if (mBundleRefs[bundleName] <= 0)
            {
                mBundles[bundleName].Unload(true);
                mBundles.Remove(bundleName);
                mBundleRefs.Remove(bundleName);
            }
        }

        public void LoadLanguage(string name)
        {
            string lowerName = name.ToLower();
            if (!lowerName.EndsWith(".ass"))
            {
                lowerName += ".ass";
            }
            string path = mBundleRoot + lowerName;
            AssetBundle bundle = AssetBundle.LoadFromFile(path);
            // The asset is looked up by the name as passed, not the lower-cased file name.
            TextAsset bindAsset = bundle.LoadAsset<TextAsset>(name);
            // Lines split on CRLF are read in pairs, original then translation; with 5 lines max
            // is 4, so pairs (0,1) and (2,3) are read and the odd last line is ignored.
            string[] words = Regex.Split(bindAsset.text, "\\r\\n");
            bundle.Unload(false);
            mLanguages.Clear();
            for (int i = 0, max = words.Length - 1; i < max; i += 2)
            {
                // Literal backslash-n sequences become real newlines in both strings.
                string original = words[i].Replace("\\n", "\n");
                string translation = words[i + 1].Replace("\\n", "\n");
                // Empty originals are skipped, and for a repeated original the first translation
                // wins.
                if (!string.IsNullOrEmpty(original) && !mLanguages.ContainsKey(original))
                    mLanguages.Add(original, translation);
            }
        }

        public string Localize(string key)
        {
            string ret;
            // Translation applies only when AppConfig.LuaBundleMode is set; otherwise, or for an
            // unknown key, the key itself comes back.
            if (AppConfig.LuaBundleMode && mLanguages.TryGetValue(key, out ret))
                return ret;
            return key;
        }
        /// <summary>
        /// 切换语言
        /// </summary>
        public void SetLanguage(string language)
        {
            LoadLanguage(string.Format("language_{0}", language));
            // Every UILabel in the scene is asked to refresh so it picks up the new table.
            UILabel[] labels = GameObject.FindObjectsOfType<UILabel>();
            foreach (var item in labels)
                item.UpdateText();
        }

        public AudioClip LoadAudioClip(string name)
        {
            string lowerName = name.ToLower();
            if (!lowerName.EndsWith(".ass"))
            {
                lowerName += ".ass";
            }
            string path = mBundleRoot + lowerName;
            AssetBundle bundle = AssetBundle.LoadFromFile(path);
            AudioClip clip = bundle.LoadAsset<AudioClip>(name);
            // Unload(false) keeps the clip usable after the bundle closes; this bundle is not
            // tracked in mBundles or counted.
            bundle.Unload(false);
            return clip;
        }
        //根据资源名称载入Asset
        public T LoadAsset<T>(string name) where T : UnityEngine.Object
        {
            AssetBundle bundle = LoadBundle(name);
            // Each call adds one reference to the bundle and its dependencies.
            return bundle.LoadAsset<T>(name);
        }
        //获取预载的Asset
        public T GetAsset<T>(string name) where T : UnityEngine.Object
        {
            UnityEngine.Object asset;
            // Shares its cache with GetPrefab by name, so an entry cached as another type makes
            // the "as T" cast return null.
            if (!mPrefabs.TryGetValue(name, out asset))
            {
                asset = LoadAsset<T>(name);
                // Only the first request per name loads, so a cached name holds one bundle
                // reference.
                mPrefabs.Add(name, asset);
            }
            return asset as T;
        }

        public GameObject GetPrefab(string name)
        {
            UnityEngine.Object asset;
            if (!mPrefabs.TryGetValue(name, out asset))
            {
                asset = LoadAsset<GameObject>(name);
                mPrefabs.Add(name, asset);
            }
            return asset as GameObject;
        }

        public void ReleaseAsset(string name, bool unloadAll = false)
        {
            // With unloadAll false nothing happens; the cached asset and bundle references stay.
            if (unloadAll)
            {
                mPrefabs.Remove(name);
                UnloadBundle(name);
            }
        }

        public void PreloadPrefabs(LuaFunction func)
        {
            StartCoroutine(LoadPrefabs(func));
        }

        IEnumerator LoadPrefabs(LuaFunction func)
        {
            // Waits one frame, then runs the Lua callback once.
            yield return 0;

            if (func != null)
            {
                func.CallOnce();
            }
        }

        IEnumerator LoadPrefabAsync(string name)
        {
            AssetBundle bundle = LoadBundle(name);
            AssetBundleRequest request = bundle.LoadAssetAsync(name, typeof(GameObject));
            yield return request;
            GameObject prefab = request.asset as GameObject;
            // Uses the same cache keys as GetPrefab.
            mPrefabs.Add(name, prefab);
        }
    }
}
