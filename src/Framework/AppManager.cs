/*
 * Boots the app. On Awake it uses a stored version number and a manifest file to decide whether
 * the packaged resource archive must first be unzipped into the persistent data folder, then
 * starts Lua and runs the Version script. Extraction and hot-update downloads both write a zip
 * archive to disk, unzip it on a background thread started by StartBackgroundWork, and poll a
 * shared state flag from a coroutine while broadcasting "update_message" progress. ExtractResource
 * continues into StartGameApp on success, and StartGameApp falls back to ExtractResource when Lua
 * fails to start. After startup, pause, resume, Escape and destroy events are forwarded to Lua
 * game functions.
 */
using UnityEngine;
using System;
using System.IO;
using System.Threading;
using System.Collections;
using Extension;
using LuaInterface;

namespace Framework
{
	/// <summary>
	/// App manager.
	/// </summary>
	public class AppManager : ManagerBase
	{
		/// <summary>
		/// Set only at the end of StartGameApp; until then OnApplicationPause forwards nothing to
		/// Lua.
		/// </summary>
		private bool isGameStart_;

		/// <summary>
		/// Version built into this code; InitPackage compares it with mCurrVer to decide whether
		/// extraction is needed.
		/// </summary>
		private int mVers;
		/// <summary>
		/// Version written to PlayerPrefs by the last StartGameApp. It reads 0 when nothing is
		/// stored, including after ExtractResource deleted the key.
		/// </summary>
		private int mCurrVer;
		/// <summary>
		/// Last thread started by StartBackgroundWork; each call overwrites the reference.
		/// </summary>
		private Thread _thread;

		void Awake()
		{
			// Keeps this manager and its running coroutines alive across scene loads.
			DontDestroyOnLoad(gameObject);
			// Lock frame rate.
			Application.targetFrameRate = 60;
			isGameStart_ = false;

			mVers = Convert.ToInt32("224");
			mCurrVer = PlayerPrefs.GetInt("com.solmedex.balls", 0);

			InitPackage();
		}

        private void InitPackage()
        {
            string dataPath = NumberFormatter.GetPersistentDataPath();
            string file = string.Format("{0}{1}.txt", dataPath, AppConfig.AssetManifestFile);

            // Extraction is skipped only when the stored version is at least mVers and the
            // manifest text file exists. For example, a stored 224 with the file present starts
            // the game directly, while a stored 0 or a missing file re-extracts.
            if (mCurrVer >= mVers && File.Exists(file))
            {
                StartCoroutine(StartGameApp());
            }
            else
            {
                StartCoroutine(ExtractResource());
            }
        }

        /// <summary>
        /// 携程解压StreamingAssets里的资源包，防止游戏主体资源太大导致的安装时间过长问题
        /// </summary>
        IEnumerator ExtractResource()
        {
            // Clearing the stored version first means an interrupted extraction leaves mCurrVer at
            // 0 on the next launch, so extraction runs again.
            PlayerPrefs.DeleteKey("com.solmedex.balls");

            string srcPath = NumberFormatter.GetStreamingAssetsPath();
            string resPath = NumberFormatter.GetPersistentDataPath();

            // The whole persistent folder is wiped, so files left by earlier hot updates are
            // discarded too.
            if (Directory.Exists(resPath))
            {
                Directory.Delete(resPath, true);
            }

            // 重新创建
            Directory.CreateDirectory(resPath);
            
            string srcfile = string.Format("{0}{1}.data", srcPath, AppConfig.AssetManifestFile);
            string resfile = string.Format("{0}{1}.data", resPath, AppConfig.AssetManifestFile);

            if (File.Exists(resfile))
            {
                File.Delete(resfile);
            }

            string str = UITextUtils.Get("正在解压游戏资源...不需要消耗流量");
            Messager.Broadcast("update_message", str, 0f, string.Empty, string.Empty);

            // On Android the streaming assets sit inside the package and can't be read with File
            // APIs, so the archive is fetched through WWW; other platforms copy the file directly.
            if (Application.platform == RuntimePlatform.Android)
            {
                WWW www = new WWW(srcfile);
                yield return www;

                if (www.isDone)
                {
                    File.WriteAllBytes(resfile, www.bytes);
                }
            }
            else
            {
                File.Copy(srcfile, resfile, true);
            }

            // state is 0 while unzipping, 1 on success and 2 on failure; the background thread
            // sets it and deletes the archive in both cases.
            int state = 0;
            StartBackgroundWork(() => {
                bool ret = TransUtils.DecompressZip(resfile, resPath);
                state = ret ? 1 : 2;
                File.Delete(resfile);
            });

            // Simulated progress grows by 0.005 every 0.02 s while below 0.90. It reaches the cap
            // after about 180 steps (roughly 3.6 s) and then holds until unzipping ends.
            float value = 0f;
            while (state == 0)
            {
                if (value < 0.90f)
                {
                    value += 0.005f;
                    Messager.Broadcast("update_message", str, value, string.Empty, string.Empty);
                }
                yield return new WaitForSeconds(0.02f);
            }

            if (_thread != null)
            {
                _thread.Abort();
            }

            // Success reports 1 and runs StartGameApp inside this coroutine. Failure leaves the
            // bar where it stopped and starts nothing further.
            if (state == 1)
            {
                str = UITextUtils.Get("游戏资源解压完成");
                Messager.Broadcast("update_message", str, 1f, string.Empty, string.Empty);
                yield return StartGameApp();
            }
            else
            {
                str = UITextUtils.Get("游戏资源加载失败...");
                Messager.Broadcast("update_message", str, value, string.Empty, string.Empty);
            }
        }
        
        /// <summary>
        /// Saves mVers first so the next launch skips extraction, then initializes resources,
        /// starts Lua and runs Version.OnVersion; only after that is the game marked as started and
        /// NativeCall created on this object.
        /// </summary>
        IEnumerator StartGameApp()
        {
            // Remember version.
            PlayerPrefs.SetInt("com.solmedex.balls", mVers);

            string str = UITextUtils.Get("正在检测游戏版本...");
            Messager.Broadcast("update_message", str, 1f, string.Empty, string.Empty);

            ResMgr.Initialize();
            yield return new WaitForEndOfFrame();

            try
            {
                Lua.StartLua();
            }
            catch (LuaException)
            {
                // A LuaException on start is handled by extracting again from scratch, which wipes
                // the folder and comes back here on success.
                StartCoroutine(ExtractResource());
                yield break;
            }

            Lua.RunFile("Version");
            Lua.CallFunction("Version.OnVersion");

            isGameStart_ = true;
            NativeCall.Create(gameObject);

            Messager.Broadcast("update_message", str, 1f, string.Empty, string.Empty);
        }

        public void NotifyUpdateComplete()
        {
            // Uses the same five-argument shape as "update_message", so listeners can read both
            // with one event type.
            Messager.Broadcast("update_complete", string.Empty, 1f, string.Empty, string.Empty);
        }

        public void DownloadGameRes(string url, float size, string content)
        {
            // All three values are passed, so the default size of the coroutine never applies to
            // calls made through here.
            StartCoroutine(OnDownloadGameRes(url, size, content));
        }

        /// <summary>
		/// 携程下载游戏资源包，通过游戏服务器返回的热更新资源URL
        /// ios苹果商店安全政策所限制
		/// </summary>
        IEnumerator OnDownloadGameRes(string url, float size = 1000000f, string content = "")
        {
            // Download progress fills 0 to 0.9 of the bar and is shown as bytes done out of size.
            // For example, size 1000000 at progress 0.5 shows half of the total and a bar of 0.45;
            // the last 0.1 belongs to unzipping.
            string str = UITextUtils.Get("正在下载游戏资源...");
            string msgProgress = string.Empty;
            Messager.Broadcast("update_message", str, 0.0f, string.Empty, string.Empty);

			string dataPath = NumberFormatter.GetPersistentDataPath();
			string outfile = string.Format("{0}{1}_hotfix.data", dataPath, AppConfig.AssetManifestFile);

            // 跨平台支持
            WWW www = new WWW(url);
            while (!www.isDone)
            {
                yield return 0;
                // Any error during the download broadcasts "update_failed" and ends the coroutine.
                if (string.IsNullOrEmpty(www.error))
                {
                    msgProgress = string.Format("{0}/{1}", NumberFormatter.FileSize(size * www.progress), NumberFormatter.FileSize(size));
                    Messager.Broadcast("update_message", str, www.progress * 0.9f, msgProgress, content);
                }
                else
                {
                    str = UITextUtils.Get("Download error!");
                    Messager.Broadcast("update_failed", str, www.progress, string.Empty, string.Empty);
                    Extension.Logger.LogError("Download error:" + www.error + ", progress:" + www.progress);
                    yield break;
                }
            }

            yield return 0;
            if (www.isDone && string.IsNullOrEmpty(www.error))
            {
                // The hot-update archive is saved under the manifest name plus _hotfix.data and
                // unzipped over the already extracted files.
                if (File.Exists(outfile))
                {
                    File.Delete(outfile);
                }

                File.WriteAllBytes(outfile, www.bytes);
                int state = 0;
                StartBackgroundWork(delegate ()
                {
                    bool ret = TransUtils.DecompressZip(outfile, dataPath);
                    state = ret ? 1 : 2;
                    File.Delete(outfile);
                });

                str = UITextUtils.Get("正在启动游戏...");
                // Starting at 0.9 and adding 0.01 per frame, the bar reaches 1 after about 10
                // frames and holds there until unzipping ends.
                float value = 0.9f;
                while (state == 0)
                {
                    if (value < 1f)
                    {
                        value += 0.01f;
                        Messager.Broadcast("update_message", str, value, string.Empty, string.Empty);
                    }
                    yield return 0;
                }

                if (_thread != null)
                {
                    _thread.Abort();
                }

                // On success, resources are reinitialized and the Version script runs again in the
                // already running Lua state.
                if (state == 1)
                {
                    ResMgr.Initialize();
                    Lua.RunFile("Version");
                    Lua.CallFunction("Version.OnVersion");
                }
                else
                {
                    Messager.Broadcast("update_failed", UITextUtils.Get("游戏资源下载失败..."), 1f, string.Empty, string.Empty);
                    Extension.Logger.LogError("Decompress file error:" + outfile);
                    yield break;
                }
            }
            else
            {
                Messager.Broadcast("update_failed", UITextUtils.Get("游戏资源下载失败..."), 1f, string.Empty, string.Empty);
            }
        }

		/// <summary>
		/// Each pause or resume is recorded with NativeCall and passed to the matching Lua
		/// function, but only once StartGameApp has finished.
		/// </summary>
		void OnApplicationPause(bool pause)
		{
			if (isGameStart_)
			{
				if (pause)
				{
					NativeCall.AddSceneData(SceneData.Home, "Pause");
					Lua.CallFunction("Game.OnGamePause");
				}
				else
				{
					NativeCall.AddSceneData(SceneData.Home, "Resume");
					Lua.CallFunction("Game.OnGameResume");
				}
            }
		}

		void Update()
		{
			// Only Escape is checked, and only in frames where some key went down.
			if (Input.anyKeyDown)
			{
				InputKey(KeyCode.Escape);
			}
		}

		void InputKey(KeyCode key)
		{
			if (Input.GetKeyDown(key))
			{
				// Lua receives the KeyCode as its integer value.
				Lua.CallFunction<int>("Game.OnKeyboard", (int)key);
			}
		}

		void OnDestroy()
		{
			// Game.OnDestroy runs in Lua before the Lua state is released.
			if (Lua != null)
			{
				Lua.CallFunction("Game.OnDestroy");
				Lua.ReleaseLua();
			}
		}

        void StartBackgroundWork(ThreadStart work)
        {
            // Stores the thread in _thread so the waiting coroutine can abort it; a second call
            // before the first finishes replaces the reference.
            _thread = new Thread(work);
            _thread.Start();
        }
	}

}
