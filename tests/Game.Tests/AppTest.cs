using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Framework;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Base of the tests that run the game: each test gets a fresh engine, a fresh persistent folder (the saved
    /// PlayerPrefs follow it), English as the device language and the log; Dispose tears the app down as quitting does.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected readonly string dataPath;
        protected readonly List<string> logs = new List<string>();

        protected AppTest()
        {
            ResetEngine();
            CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
            dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Application.persistentDataPath = dataPath;
            Application.logMessageReceived += OnLog;
        }

        /// <summary>
        /// Destroys every object, as quitting does, and forgets the app so that the next start builds a new one.
        /// </summary>
        protected static void ResetEngine()
        {
            EngineLoop.Reset();
            typeof(AppSystem).GetField("app_", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        void OnLog(string condition, string stackTrace, LogType type)
        {
            lock (logs)
            {
                logs.Add(type + ": " + condition);
            }
        }

        protected bool Logged(string part)
        {
            lock (logs)
            {
                return logs.Exists(l => l.Contains(part));
            }
        }

        /// <summary>
        /// Builds the first scene as the host does and runs frames until the loading screen reads
        /// "Checking for update..." (Lua started, Version.OnVersion called) or the timeout.
        /// </summary>
        protected UILabel StartApp()
        {
            Program.BuildFirstScene();
            UILabel text = GameObject.Find("LoadingView").transform.Find("LoadingText").GetComponent<UILabel>();
            EngineLoop.RunUntil(() => text.text == "Checking for update..." && Logged("Version 1.0.0"), 20f);
            return text;
        }

        protected static T Manager<T>() where T : ManagerBase
        {
            return AppSystem.Instance.GetManager<T>();
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            Application.logMessageReceived -= OnLog;
            try
            {
                Directory.Delete(dataPath, true);
                File.Delete(dataPath + ".prefs");
            }
            catch (IOException)
            {
            }
        }
    }
}
