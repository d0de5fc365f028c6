/*
 * Runs the app's startup and download jobs end to end through the engine loop: a repeated first
 * start, a corrupt package, resource downloads from a local HTTP listener, asset loads reported to
 * a Lua callback, the loading and start views reacting to broadcast events, and escape, pause and
 * destroy reaching Lua. The static helpers build uncompressed zip packages in memory, pick a free
 * loopback port and answer one request per listener, so each download test controls exactly which
 * bytes and status the client receives. The class also listens for app messages and records them
 * in heard, so failures can be checked as broadcasts as well as on screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Framework;
using LuaInterface;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Implementing IMessage lets the not-found test register the instance with AppSystem and
    /// collect every broadcast it sees.
    /// </summary>
    public class AppJobsTests : AppTest, IMessage
    {
        /// <summary>
        /// Lua source that replaces the Version table with version 2.0.0; its OnVersion logs
        /// "Version 2.0.0", which the download test waits for as the sign that the unpacked script
        /// was run again.
        /// </summary>
        const string NewVersion = "Version = { version = '2.0.0', support = '1.0.0' }\n"
            + "function Version.OnVersion() XDebug.Log('Version ' .. Version.version) end\n";

        readonly List<string> heard = new List<string>();

        void IMessage.OnMessage(IEventData<string> message)
        {
            // Each entry is the event key, a colon and the message's first payload string; when
            // the message is not of that five-argument form, the ?. yields null and the
            // concatenation leaves the part after the colon empty.
            heard.Add(message.eventKey + ": " + message.GetMessage<EventData<string, string, float, string, string>>()?.eventData1);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SecondStartSkipsExtractionUnlessTheManifestIsMissing(bool manifest)
        {
            // The first start leaves assets.txt and the extracted files in dataPath; the second
            // start below is the one under test.
            StartApp();
            ResetEngine();
            if (!manifest)
            {
                // Without assets.txt the test expects extraction to run again and remove the
                // marker; with it, the marker must survive.
                File.Delete(Path.Combine(dataPath, "assets.txt"));
            }
            string marker = Path.Combine(dataPath, "marker");
            File.WriteAllText(marker, "");
            lock (logs)
            {
                // Clearing the first start's lines makes the Version check below prove that the
                // second start ran the version script itself.
                logs.Clear();
            }

            Assert.Equal("Checking for update...", StartApp().text);
            Assert.True(Logged("Log: Version 1.0.0"));
            Assert.Equal(manifest, File.Exists(marker));
        }

        [Fact]
        public void CorruptPackageFailsToLoad()
        {
            string package = Path.Combine(Application.streamingAssetsPath, "assets.data");
            byte[] original = File.ReadAllBytes(package);
            try
            {
                // The real package is read first and restored in finally, so later tests still
                // start from a valid one.
                File.WriteAllText(package, "not a zip");
                UILabel text;
                // The worker logs its failure before reporting it, so holding the log lock keeps the failure
                // until the scene is built; failing within Main.Awake it would be broadcast before the
                // LoadingView listens and the screen would stay blank.
                lock (logs)
                {
                    Program.BuildFirstScene();
                    text = Label("LoadingText");
                }
                Assert.True(EngineLoop.RunUntil(() => text.text == "Failed to load the game..."));
                // Pausing after the failure must not reach the scene or version scripts, which a
                // failed load never started.
                EngineLoop.SendApplicationPause(true);
                Assert.False(Logged("Scene data"));
                Assert.False(Logged("Version 1.0.0"));
            }
            finally
            {
                File.WriteAllBytes(package, original);
            }
        }

        [Fact]
        public void DownloadGameResShowsProgressUnpacksAndRerunsVersion()
        {
            StartApp();
            // The language table is a zip of its own, nested inside the package as
            // res/language_en.ass; its CRLF lines pair the key Login with the text Sign in.
            byte[] language = Zip(("language_en", Encoding.UTF8.GetBytes("Login\r\nSign in\r\n")));
            // 20000 bytes of stored noise keep the package well above 10240 bytes, so the first
            // write below is a strict prefix and the download really stalls halfway.
            byte[] zip = Zip(("lua/Version.lua", Encoding.UTF8.GetBytes(NewVersion)), ("res/language_en.ass", language), ("extra.bin", Noise(20000)));
            var gate = new ManualResetEventSlim();
            int port = FreePort();
            using (Serve(port, r =>
            {
                // Setting ContentLength64 lets the client know the total size while only the first
                // 10240 bytes have arrived.
                r.ContentLength64 = zip.Length;
                r.OutputStream.Write(zip, 0, 10240);
                r.OutputStream.Flush();
                // Blocks the response for up to 10 seconds until the test has checked progress,
                // then sends the rest.
                gate.Wait(10000);
                r.OutputStream.Write(zip, 10240, zip.Length - 10240);
            }))
            {
                UILabel text = Label("LoadingText"), intro = Label("LbDownloadIntro");
                Manager<AppManager>().DownloadGameRes(Url(port), zip.Length, "New tables");
                Assert.Equal("Downloading files...", text.text);
                Assert.True(EngineLoop.RunUntil(() => intro.text.StartsWith("10KB/")));
                Assert.Equal("Downloading files...", text.text);
                // 10240 received bytes are shown as 10KB, and the total in KB with at most one
                // decimal, while the status text stays at "Downloading files...".
                Assert.Matches(@"^10KB/\d+(\.\d)?KB$", intro.text);
                gate.Set();
                Assert.True(EngineLoop.RunUntil(() => Logged("Log: Version 2.0.0")));
            }
            // By now the listener is disposed; these checks show the script was extracted
            // unchanged, the nested language table was loaded, and no downloaded package file was
            // left in dataPath.
            Assert.Equal(NewVersion, File.ReadAllText(Path.Combine(dataPath, "lua", "Version.lua")));
            Assert.Equal("Sign in", Manager<ResManager>().Localize("Login"));
            Assert.False(File.Exists(Path.Combine(dataPath, "assets_hotfix.data")));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DownloadGameResReportsNotFoundAndRefused(bool serve404)
        {
            UILabel text = StartApp();
            AppSystem.Instance.AddMessageListener(this);
            int port = FreePort();
            // A using statement accepts null, so with serve404 false nothing listens on the free
            // port and the connection is refused.
            using (serve404 ? Serve(port, r => r.StatusCode = 404) : null)
            {
                Manager<AppManager>().DownloadGameRes(Url(port), 1000f, "");
                Assert.True(EngineLoop.RunUntil(() => heard.Exists(m => m.StartsWith("update_failed"))));
            }
            // Either message is accepted, and the broadcast must carry exactly the text on screen.
            Assert.Contains(text.text, new[] { "Download error!", "Failed to download the files..." });
            Assert.Contains("update_failed: " + text.text, heard);
        }

        [Fact]
        public void UpdateCompleteRemovesLoadingViewAndStartViewFollowsTheLobby()
        {
            StartApp();
            GameObject loading = GameObject.Find("LoadingView");
            Transform start = GameObject.Find("StartView").transform;
            GameObject login = start.Find("LoginBackground").gameObject, lobby = start.Find("LobbyBackground").gameObject;
            Transform more = start.Find("MoreGameBackground");

            Manager<AppManager>().NotifyUpdateComplete();
            // Destroy takes effect at the end of a frame; after it, Unity's overloaded == makes
            // the destroyed object equal null, which is why the check uses == rather than
            // Assert.Null.
            EngineLoop.Frame();
            Assert.True(loading == null);

            Messager<string> messenger = AppSystem.Instance.Messenger;
            messenger.Broadcast("enter_lobby");
            Assert.False(login.activeSelf);
            Assert.True(lobby.activeSelf);
            messenger.Broadcast("show_more_game");
            // show_more_game pushes the lobby back to z 100000 and brings the more-games panel to
            // 0; hide_more_game swaps them back.
            Assert.Equal(100000f, lobby.transform.localPosition.z);
            Assert.Equal(0f, more.localPosition.z);
            messenger.Broadcast("hide_more_game");
            Assert.Equal(0f, lobby.transform.localPosition.z);
            Assert.Equal(100000f, more.localPosition.z);
            messenger.Broadcast("exit_lobby");
            Assert.True(login.activeSelf);
            Assert.False(lobby.activeSelf);
        }

        [Fact]
        public void LoadAssetDownloadsUnpacksAndRecordsTheVersion()
        {
            StartApp();
            LuaManager lua = Manager<LuaManager>();
            LoadManager load = Manager<LoadManager>();
            // Each status the loader reports is appended to the global Lua table loads, in order.
            LuaFunction func = lua.DoString<LuaFunction>("loads = {} return function(status) loads[#loads + 1] = status end");
            byte[] zip = Zip(("res/table_blue.ass", new byte[100]));
            int port = FreePort();
            Assert.False(load.IsAssetUpToDate("table_blue", "3"));
            using (Serve(port, r => r.OutputStream.Write(zip, 0, zip.Length)))
            {
                load.LoadAsset("table_blue", "3", Url(port), func);
                Assert.True(EngineLoop.RunUntil(() => load.IsAssetUpToDate("table_blue", "3")));
            }
            // At least one 0 followed by a single final 1, for example "0,0,1"; the regex rejects
            // a run that reports only 1.
            Assert.Matches("^(0,)+1$", lua.DoString<string>("return table.concat(loads, ',')"));
            Assert.True(File.Exists(Path.Combine(dataPath, "res", "table_blue.ass")));

            lua.DoString<object>("loads = {}");
            // A newly freed port with no listener makes the load fail: the test expects a final
            // status of 2 and the version to stay unrecorded.
            load.LoadAsset("table_red", "1", Url(FreePort()), func);
            Assert.True(EngineLoop.RunUntil(() => lua.DoString<bool>("return loads[#loads] == 2")));
            Assert.False(load.IsAssetUpToDate("table_red", "1"));
        }

        [Fact]
        public void EscapePauseResumeAndDestroyReachLua()
        {
            StartApp();
            LuaManager lua = Manager<LuaManager>();
            lua.DoString<object>("Game = {}\n"
                + "function Game.OnKeyboard(key) XDebug.Log('key ' .. key) end\n"
                + "function Game.OnGamePause() XDebug.Log('paused') end\n"
                + "function Game.OnGameResume() XDebug.Log('resumed') end\n"
                + "function Game.OnDestroy() XDebug.Log('destroyed') end");

            EngineLoop.PressKey(KeyCode.Space);
            EngineLoop.Frame();
            // Space is not forwarded; Escape reaches Game.OnKeyboard as its Unity KeyCode value
            // 27.
            Assert.False(Logged("Log: key"));
            EngineLoop.PressKey(KeyCode.Escape);
            EngineLoop.Frame();
            Assert.True(Logged("Log: key 27"));

            EngineLoop.SendApplicationPause(true);
            Assert.True(Logged("Log: Scene data Home: Pause"));
            Assert.True(Logged("Log: paused"));
            EngineLoop.SendApplicationPause(false);
            Assert.True(Logged("Log: Scene data Home: Resume"));
            Assert.True(Logged("Log: resumed"));

            // The function handle is taken before App is destroyed; the test expects calling it
            // afterwards to throw, along with OnDestroy having run.
            LuaFunction held = lua.DoString<LuaFunction>("return function() end");
            UnityEngine.Object.Destroy(GameObject.Find("App"));
            EngineLoop.Frame();
            Assert.True(Logged("Log: destroyed"));
            Assert.Throws<LuaException>(() => held.Call());
        }

        static UILabel Label(string name)
        {
            return GameObject.Find("LoadingView").transform.Find(name).GetComponent<UILabel>();
        }

        static int FreePort()
        {
            // Binding to port 0 lets the OS assign an unused port, which is read back and released
            // for a server or client to use.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            return port;
        }

        static string Url(int port)
        {
            return "http://127.0.0.1:" + port + "/package.zip";
        }

        /// <summary>
        /// Answers exactly one request on a background task, letting respond set the status or
        /// write the body before the response is closed; the caller disposes the listener to stop
        /// it.
        /// </summary>
        static HttpListener Serve(int port, Action<HttpListenerResponse> respond)
        {
            var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            Task.Run(() =>
            {
                HttpListenerResponse response = http.GetContext().Response;
                respond(response);
                response.Close();
            });
            return http;
        }

        static byte[] Noise(int length)
        {
            var bytes = new byte[length];
            // A fixed seed gives the same bytes on every run, so package sizes and offsets never
            // change.
            new System.Random(1).NextBytes(bytes);
            return bytes;
        }

        /// <summary>
        /// Entries are stored without compression, so the package is about as large as its data and
        /// the byte offsets used by the tests stay predictable.
        /// </summary>
        static byte[] Zip(params (string name, byte[] data)[] entries)
        {
            using (var memory = new MemoryStream())
            {
                using (var zip = new ZipArchive(memory, ZipArchiveMode.Create))
                {
                    foreach (var (name, data) in entries)
                    {
                        using (Stream stream = zip.CreateEntry(name, CompressionLevel.NoCompression).Open())
                        {
                            stream.Write(data, 0, data.Length);
                        }
                    }
                }
                // ToArray is read after the archive is disposed, because the archive writes its
                // central directory on dispose; MemoryStream still supports ToArray once closed.
                return memory.ToArray();
            }
        }
    }
}
