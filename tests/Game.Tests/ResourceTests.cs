/*
 * Tests resource, localization, view, game, pool and sound managers by writing zip archives with a
 * ".ass" extension into dataPath/res, each holding one entry named after its asset. A "res"
 * archive with an AssetBundleManifest entry lists dependencies as "a.ass: shared.ass" lines, so a
 * and b both hold shared. StartWithBundles writes these, initializes ResManager and creates the
 * objects tagged CameraScene, CameraTips and Game that views and games attach to. Calls that
 * finish later hand their object to a Lua function that stores it in a global, and Called runs
 * frames until it is set. The release tests trace how unloading a dependency waits for its last
 * holder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using Framework;
using LuaInterface;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class ResourceTests : AppTest
    {
        ResManager res;
        GameObject scenes;
        GameObject tips;
        GameObject gameRoot;

        void Bundle(string file, string entry, string text = "")
        {
            string path = Path.Combine(dataPath, "res", file);
            // ZipArchiveMode.Create fails on an existing file, so the old archive is deleted
            // first; this also lets a test rewrite a bundle.
            File.Delete(path);
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry(entry).Open()))
            {
                writer.Write(text);
            }
        }

        // The app as the host starts it, given the test's bundles, a manifest listing them and the tagged objects.
        void StartWithBundles()
        {
            StartApp();
            foreach (string name in new[] { "shared", "a", "b", "LoginView", "music", "menu", "fx" })
            {
                // Files are named in lower case while the entry keeps its case, so "LoginView"
                // goes into loginview.ass.
                Bundle(name.ToLower() + ".ass", name);
            }
            Bundle("res", "AssetBundleManifest", "a.ass: shared.ass\nb.ass: shared.ass\n");
            res = Manager<ResManager>();
            // Initialize runs only after every archive and the manifest are written.
            res.Initialize();
            scenes = new GameObject("Scenes") { tag = "CameraScene" };
            scenes.AddComponent<Camera>();
            scenes.AddComponent<UICamera>();
            tips = new GameObject("Tips") { tag = "CameraTips" };
            tips.AddComponent<Camera>();
            gameRoot = new GameObject("GameRoot") { tag = "Game" };
        }

        static T Lua<T>(string chunk)
        {
            return Manager<LuaManager>().DoString<T>(chunk);
        }

        static LuaFunction Recorder()
        {
            return Lua<LuaFunction>("return function(go) last = go end");
        }

        // Runs frames until a Recorder() function was called, then gives what it was called with.
        static GameObject Called()
        {
            EngineLoop.RunUntil(() => Lua<object>("return last") != null, 5f);
            // Clears last so the next Called waits for a new call rather than returning the old
            // object.
            return Lua<GameObject>("local go = last last = nil return go");
        }

        [Fact]
        public void AssetsLoadWithTheirBundlesDependenciesAndAreCached()
        {
            StartWithBundles();
            GameObject prefab = res.GetPrefab("a");
            // Deleting shared.ass after loading a, and still loading "shared" below, shows that
            // the dependency was loaded together with a and is kept.
            File.Delete(Path.Combine(dataPath, "res", "shared.ass"));

            Assert.Equal("a", prefab.name);
            Assert.False(prefab.activeInHierarchy);
            Assert.Same(prefab, res.GetPrefab("a"));
            Assert.Equal("shared", res.LoadAsset<AudioClip>("shared").name);
            Assert.Same(res.GetAsset<AudioClip>("shared"), res.GetAsset<AudioClip>("shared"));
            Assert.Equal("shoot_ball_snd", res.LoadAudioClip("shoot_ball_snd").name);
        }

        [Fact]
        public void InitializeLoadsTheDeviceLanguageAndSetLanguageAnother()
        {
            StartWithBundles();
            // Language files pair lines: a source text, then its translation, separated by CRLF.
            Bundle("language_fr.ass", "language_fr", "Start\r\nCommencer");
            Bundle("language_de.ass", "language_de", "Start\r\nStarten");
            new GameObject("Label").AddComponent<UILabel>().text = "Start";
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // Under a fr-FR UI culture, Initialize loads language_fr. The culture is put back
                // in finally so later tests keep their own.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                res.Initialize();
                Assert.Equal("Commencer", res.Localize("Start"));
                res.SetLanguage("de");
                Assert.Equal("Starten", res.Localize("Start"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void OpenedViewsGoUnderTheirCameraWithALuaBehaviourAndAreReused()
        {
            StartWithBundles();
            ViewManager views = Manager<ViewManager>();
            views.OpenSceneView("LoginView", Recorder());
            GameObject view = Called();
            // Opening the same view again gives back the same object, so the scene camera keeps a
            // single child.
            views.OpenSceneView("LoginView", Recorder());
            GameObject again = Called();
            views.OpenTipsView("LoginView", Recorder());
            GameObject tip = Called();

            Assert.Equal("LoginView", view.name);
            Assert.Same(scenes.transform, view.transform.parent);
            Assert.True(view.activeInHierarchy);
            Assert.NotNull(view.GetComponent<LuaBehaviour>());
            Assert.Same(view, again);
            Assert.Equal(1, scenes.transform.childCount);
            Assert.Same(tips.transform, tip.transform.parent);
            Assert.NotNull(tip.GetComponent<LuaBehaviour>());
        }

        [Fact]
        public void EnterGamePutsTheGameInSceneOneAndExitGameLeavesIt()
        {
            StartWithBundles();
            Camera camera = scenes.GetComponent<Camera>();
            Manager<GameManager>().EnterGame("a", Recorder());
            GameObject game = Called();

            // EnterGame adds the game scene as the second loaded scene, turns the scene camera off
            // and keeps the screen awake; ExitGame undoes all three and unloads the scene, so
            // index 1 no longer exists.
            Assert.Equal(1, SceneManager.GetSceneAt(1).buildIndex);
            Assert.Equal("a", game.name);
            Assert.Same(gameRoot.transform, game.transform.parent);
            Assert.NotNull(game.GetComponent<LuaBehaviour>());
            Assert.False(camera.enabled);
            Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);

            Manager<GameManager>().ExitGame();
            Assert.True(camera.enabled);
            Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
            Assert.Throws<ArgumentOutOfRangeException>(() => SceneManager.GetSceneAt(1));
        }

        [Fact]
        public void SoundPlaysMusicAndEffectsFromTheirBundles()
        {
            StartWithBundles();
            SoundManager sound = Manager<SoundManager>();
            AudioSource music = sound.GetComponent<AudioSource>();
            sound.PlayMusic("music");
            AudioClip first = music.clip;
            Assert.Equal("music", first.name);
            Assert.True(music.isPlaying);
            Assert.True(music.loop);

            sound.PlayMusic("menu");
            Assert.Equal("menu", music.clip.name);
            // Switching music unloads the audio data of the clip it replaced.
            Assert.Equal(AudioDataLoadState.Unloaded, first.loadState);
            sound.StopMusic();
            Assert.False(music.isPlaying);

            sound.PlayEffect("fx");
            sound.PlayEffectAtPoint("shoot_ball_snd");
            Assert.Equal(new[] { "fx", "shoot_ball_snd" }, EngineLoop.playedClips);
        }

        [Fact]
        public void LuaBehaviourCallsTheViewsLuaTable()
        {
            StartWithBundles();
            Lua<object>(@"LoginView = {}
                function LoginView.Awake(go) awoken = go calls = 'Awake' end
                function LoginView.Start() calls = calls .. ' Start' end
                function LoginView.OnDestroy() calls = calls .. ' OnDestroy' end");
            Manager<GameManager>().CreateView("LoginView", Recorder());
            GameObject view = Called();
            // One more frame lets Start run after Awake.
            EngineLoop.Frame();
            Assert.Same(gameRoot.transform, view.transform.parent);
            Assert.Same(view, Lua<GameObject>("return awoken"));
            Assert.Equal("Awake Start", Lua<string>("return calls"));

            // With true the object is destroyed; Unity finishes that at the end of the frame, so
            // the check comes after Frame.
            Manager<GameManager>().ReleaseObject(view, true);
            EngineLoop.Frame();
            Assert.True(view == null);
            Assert.Equal("Awake Start OnDestroy", Lua<string>("return calls"));
        }

        [Fact]
        public void ASharedBundleGoesWithTheLastReleaseThatUnloadsAll()
        {
            StartWithBundles();
            GameObject a = res.GetPrefab("a");
            res.GetPrefab("b");
            AudioClip clip = res.LoadAsset<AudioClip>("shared");
            // A release without true keeps the cached prefab.
            res.ReleaseAsset("a");
            Assert.Same(a, res.GetPrefab("a"));

            res.ReleaseAsset("shared", true);
            // Releasing a with true destroys its prefab, but shared stays loaded while b still
            // holds it; only b's release unloads it, and a can be loaded again afterwards.
            res.ReleaseAsset("a", true);
            Assert.True(a == null);
            Assert.Equal(AudioDataLoadState.Loaded, clip.loadState);
            res.ReleaseAsset("b", true);
            Assert.Equal(AudioDataLoadState.Unloaded, clip.loadState);
            Assert.NotNull(res.GetPrefab("a"));

            // A bundle loaded twice holds its dependency twice, until its second release.
            clip = res.LoadAsset<AudioClip>("shared");
            res.ReleaseAsset("shared", true);
            // a was already loaded once by GetPrefab above, so this is its second load, and its
            // first release below leaves shared held.
            res.LoadAsset<GameObject>("a");
            res.ReleaseAsset("a", true);
            Assert.Equal(AudioDataLoadState.Loaded, clip.loadState);
            res.ReleaseAsset("a", true);
            Assert.Equal(AudioDataLoadState.Unloaded, clip.loadState);
        }

        [Fact]
        public void HasBundleAddsTheExtensionAndFoldsCase()
        {
            StartWithBundles();
            // The name is compared case-insensitively and ".ass" is added when it is missing.
            Assert.True(res.HasBundle("LoginView"));
            Assert.True(res.HasBundle("LOGINVIEW.ASS"));
            Assert.False(res.HasBundle("missing"));
        }

        [Fact]
        public void LanguagesPairCrlfLinesAndTranslateOnlyInBundleMode()
        {
            StartWithBundles();
            // Only CRLF separates lines, so "A\nB" followed by a bare LF and "C" is one line, and
            // a literal backslash-n becomes a newline. The duplicate "Hello" keeps its first
            // translation, and "" maps to "" even though a pair starting with an empty line
            // exists.
            Bundle("language_xx.ass", "language_xx", "Hello\r\nBonjour\r\nHello\r\nSalut\r\n\r\nVide\r\nA\\nB\nC\r\nX\\nY\nZ\r\nOdd");
            res.LoadLanguage("language_xx");
            Assert.Equal("Bonjour", res.Localize("Hello"));
            Assert.Equal("", res.Localize(""));
            Assert.Equal("X\nY\nZ", res.Localize("A\nB\nC"));
            try
            {
                // With LuaBundleMode off, Localize returns the key unchanged; the flag is static,
                // so finally restores it.
                AppConfig.LuaBundleMode = false;
                Assert.Equal("Hello", res.Localize("Hello"));
            }
            finally
            {
                AppConfig.LuaBundleMode = true;
            }
        }

        [Fact]
        public void PreloadPrefabsCallsItsFunctionOnceOnALaterFrame()
        {
            StartWithBundles();
            // The function is not called at once; after 0.1 seconds of frames it has run exactly
            // once.
            res.PreloadPrefabs(Lua<LuaFunction>("return function() preloaded = (preloaded or 0) + 1 end"));
            Assert.Null(Lua<object>("return preloaded"));
            EngineLoop.Run(0.1f);
            Assert.Equal(1.0, Lua<double>("return preloaded"));
        }

        [Fact]
        public void CreateViewPutsTheViewUnderItsParentOrLogsAMissingPrefab()
        {
            StartWithBundles();
            GameObject parent = new GameObject("Parent");
            parent.transform.localPosition = new Vector3(5f, 0f, 0f);
            GameObject view = Manager<ViewManager>().CreateView("LoginView", parent);
            Assert.Equal("LoginView", view.name);
            Assert.Same(parent.transform, view.transform.parent);
            // localPosition is reset to zero under the parent, even though the parent is offset.
            Assert.Equal(Vector3.zero, view.transform.localPosition);

            Assert.Null(Manager<ViewManager>().CreateView("missing", parent));
            Assert.True(Logged("Error: Cannot load:missing"));
        }

        [Fact]
        public void ClosedViewsAndReleasedObjectsHideOrGo()
        {
            StartWithBundles();
            GameObject[] objects = { new GameObject("1"), new GameObject("2"), new GameObject("3"), new GameObject("4") };
            // false only hides and true destroys, for views and released objects alike;
            // destruction shows after the frame.
            Manager<ViewManager>().CloseView(objects[0], false);
            Manager<ViewManager>().CloseView(objects[1], true);
            Manager<GameManager>().ReleaseObject(objects[2], false);
            Manager<GameManager>().ReleaseObject(objects[3], true);
            EngineLoop.Frame();
            Assert.False(objects[0].activeSelf);
            Assert.True(objects[1] == null);
            Assert.False(objects[2].activeSelf);
            Assert.True(objects[3] == null);
        }

        [Fact]
        public void TheSceneCameraTurnsOffBlocksEventsForAWhileAndTipsMapToTheScreen()
        {
            StartWithBundles();
            ViewManager views = Manager<ViewManager>();
            UICamera ui = scenes.GetComponent<UICamera>();
            views.SetCameraActive(false);
            Assert.False(scenes.GetComponent<Camera>().enabled);

            // Blocking clears the event mask; it comes back as 1 << 5 after more than 2.4 and at
            // most 2.6 seconds.
            views.SetEventReceiver(false);
            Assert.Equal(0, (int)ui.eventReceiverMask);
            EngineLoop.Run(2.4f);
            Assert.Equal(0, (int)ui.eventReceiverMask);
            EngineLoop.Run(0.2f);
            Assert.Equal(1 << 5, (int)ui.eventReceiverMask);

            scenes.transform.position = new Vector3(9f, 9f, 0f);
            GameObject go = new GameObject("Target");
            go.transform.position = new Vector3(1f, 2f, 0f);
            go.transform.localScale = new Vector3(2f, 2f, 2f);
            // Position (1, 2, 0) plus offset (1, 0, 0) times scale 2 gives (3, 2, 0), projected
            // through the tips camera; the scene camera is moved to show it plays no part.
            Vector3 expected = tips.GetComponent<Camera>().WorldToScreenPoint(new Vector3(3f, 2f, 0f));
            Assert.Equal(expected, views.GetScreenPosition(go, new Vector3(1f, 0f, 0f)));
        }

        [Fact]
        public void PoolsGrowWhenEmptyReuseReturnedObjectsAndLogUnknownNames()
        {
            StartWithBundles();
            GameManager game = Manager<GameManager>();
            GameObject table = new GameObject("Table");
            // The pool starts with no objects and grows on each spawn. Returned objects are
            // deactivated and moved off their parent, and the next spawn reuses them.
            game.CreatePool("balls", 0, 5, "a");
            GameObject first = game.SpawnFromPool("balls", table);
            GameObject second = game.SpawnFromPool("balls", table);
            Assert.NotSame(first, second);
            Assert.Equal(2, table.transform.childCount);
            Assert.Same(table.transform, first.transform.parent);
            Assert.True(first.activeInHierarchy);

            game.ReturnToPool("balls", first);
            Assert.False(first.activeSelf);
            Assert.NotSame(table.transform, first.transform.parent);
            Assert.Same(first, game.SpawnFromPool("balls", table));

            Assert.Null(Manager<PoolManager>().Spawn("nope"));
            Assert.True(Logged("Error: Invalid pool name: nope"));
        }

        [Fact]
        public void SoundSwitchesPersistAndEffectsAreCachedUntilUnloaded()
        {
            StartWithBundles();
            SoundManager sound = Manager<SoundManager>();
            AudioSource music = sound.GetComponent<AudioSource>();
            AudioSource effects = GameObject.Find("_SoundObject").GetComponent<AudioSource>();
            // AudioList is private, so the effect cache is read through reflection.
            var cache = (Dictionary<string, AudioClip>)typeof(SoundManager).GetField("AudioList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sound);
            Assert.True(sound.MusicEnabled && sound.EffectEnabled);
            Assert.Equal(0.5f, music.volume);

            sound.PlayEffect("fx");
            AudioClip clip = cache["fx"];
            File.Delete(Path.Combine(dataPath, "res", "fx.ass"));
            // With fx.ass deleted, the effect still plays from the cache; once the clip is
            // unloaded, the next play reloads it from the rewritten bundle.
            sound.PlayEffect("fx");
            Assert.Same(clip, cache["fx"]);
            Bundle("fx.ass", "fx");
            Resources.UnloadAsset(clip);
            sound.PlayEffect("fx");
            Assert.NotSame(clip, cache["fx"]);
            Assert.Equal(AudioDataLoadState.Loaded, cache["fx"].loadState);

            // Stopping a clip other than the one playing leaves the effect playing.
            sound.StopEffect("menu");
            Assert.True(effects.isPlaying);
            sound.StopEffect("fx");
            Assert.False(effects.isPlaying);

            sound.MusicVolume = 0.25f;
            Assert.Equal(0.25f, music.volume);
            sound.MusicEnabled = false;
            sound.EffectEnabled = false;
            SoundManager other = new GameObject("Other").AddComponent<SoundManager>();
            // A new SoundManager reads the switches and volume the first one set.
            Assert.False(other.MusicEnabled || other.EffectEnabled);
            Assert.Equal(0.25f, other.MusicVolume);
            sound.PlayMusic("music");
            sound.PlayEffect("fx");
            // With music off nothing plays, and with effects off nothing is recorded, so the count
            // stays at the three earlier fx plays.
            Assert.False(music.isPlaying);
            Assert.Equal(3, EngineLoop.playedClips.Count);
        }
    }
}
