/*
 * Downloads named asset archives on demand and unzips them into the persistent data folder on a
 * background thread. Each asset's version is tracked in PlayerPrefs under assetName plus _Version.
 * Progress and results go to a Lua callback as a LoadStatus code and a value: 0 to 0.9 while
 * downloading, up to 1 while unzipping.
 */
using UnityEngine;
using Extension;
using System.Collections;
using System.IO;
using System.Threading;
using LuaInterface;

namespace Framework
{
    /// <summary>
    /// 销放热更新资源管理器.
    /// <remarks>
    /// 使用到LuaFramework的thread和下载文件代码
    /// </remarks>
    /// </summary>
    public class LoadManager : ManagerBase
    {

        /// <summary>
        /// These values are passed to Lua as integers, so their order must not change.
        /// </summary>
        enum LoadStatus
        {
            Loading = 0,
            LoadComplete,
            LoadFail
        }

        public bool IsAssetUpToDate(string assetName, string assetVer)
        {
            // Compares the version saved after the last successful load with assetVer exactly.
            var local = PlayerPrefs.GetString(assetName + "_Version");
            return local == assetVer;
        }

        public void LoadAsset(string assetName, string assetVer, string url, LuaFunction func)
        {
            StartCoroutine(OnLoadAsset(assetName, assetVer, url, func));
        }

        /// <summary>
		/// 携程下载资源包，通过游戏服务器返回的热更新资源URL
		/// </summary>
        IEnumerator OnLoadAsset(string assetName, string assetVer, string url, LuaFunction func)
        {
            string dataPath = NumberFormatter.GetPersistentDataPath();
            // Each asset gets its own temporary archive name, so different assets can download at
            // the same time without sharing a file.
            string outfile = string.Format("{0}load_{1}.data", dataPath, assetName);

            // 跨平台支持
            WWW www = new WWW(url);
            while (!www.isDone)
            {
                yield return 0;
                if (string.IsNullOrEmpty(www.error))
                {
                    // Download progress is scaled by 0.9; for example, 0.5 is reported as 0.45.
                    func.Call((int)LoadStatus.Loading, www.progress * 0.9);
                }
                else
                {
                    func.Call((int)LoadStatus.LoadFail, 0);
                    Extension.Logger.LogError("Download error:" + www.error + ", progress:" + www.progress);
                    www.Dispose();
                    yield break;
                }
            }

            yield return 0;
            if (www.isDone && string.IsNullOrEmpty(www.error))
            {
                if (File.Exists(outfile))
                {
                    File.Delete(outfile);
                }

                File.WriteAllBytes(outfile, www.bytes);
                www.Dispose();
                // state is 0 while unzipping, 1 on success and 2 on failure; the thread deletes
                // the archive in both cases.
                int state = 0;
                Thread _thread = StartBackgroundWork(delegate ()
                {
                    bool ret = TransUtils.DecompressZip(outfile, dataPath);
                    state = ret ? 1 : 2;
                    File.Delete(outfile);
                });

                float value = 0.9f;
                while (state == 0)
                {
                    // Starting at 0.9 and adding 0.005 per frame, the value reaches 1 after about
                    // 20 frames and then holds.
                    if (value < 1f)
                    {
                        value += 0.005f;
                        func.Call((int)LoadStatus.Loading, value);
                    }
                    yield return 0;
                }

                if (_thread != null)
                {
                    _thread.Abort();
                }

                if (state == 1)
                {
                    func.Call((int)LoadStatus.LoadComplete, (int)LoadStatus.LoadComplete);
                    // The version is saved only after a successful unzip, so a failed load still
                    // reads as out of date and can be requested again.
                    PlayerPrefs.SetString(assetName + "_Version", assetVer);
                }
                else
                {
                    func.Call((int)LoadStatus.LoadFail, 0);
                    Extension.Logger.LogError("Decompress file error:" + outfile);
                    yield break;
                }
            }
            else
            {
                www.Dispose();
                func.Call((int)LoadStatus.LoadFail, 0);
            }
        }

        Thread StartBackgroundWork(ThreadStart work)
        {
            Thread _thread = new Thread(work);
            _thread.Start();
            return _thread;
        }
    }
}
