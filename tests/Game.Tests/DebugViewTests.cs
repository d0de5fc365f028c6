/*
 * Drives the development debug console through IMGUI button clicks and checks what it draws and
 * writes: captured logs and counters, the daily log file, the version title, the network tab,
 * hotfix downloads, log upload and the host switch. Tests that need HTTP point the http_proxy
 * environment variable at a raw TcpListener, which records each request line in requests and
 * answers through a callback. Dispose stops the listener, clears the variable and restores the
 * default proxy that the constructor saved, because all three are shared by the whole process.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Framework;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The debug console that the start class opens in development builds, its buttons pressed as IMGUI clicks.
    /// Its fixed hosts (hotfix.example) reach a local server through Mono's http_proxy.
    /// </summary>
    public class DebugViewTests : AppTest
    {
        /// <summary>
        /// Saved when the test is constructed, so Dispose can restore the process-wide default
        /// after ServeThroughProxy replaces it.
        /// </summary>
        readonly IWebProxy proxy = WebRequest.DefaultWebProxy;
        /// <summary>
        /// Port 0 lets the OS pick the port; the listener only starts when a test calls
        /// ServeThroughProxy, and Dispose stops it either way.
        /// </summary>
        readonly TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Request lines, one per line, appended by the serving task under a lock on server.
        /// </summary>
        string requests = "";

        void Click(string button)
        {
            // Two frames follow the click so the assertions see what the console draws after it
            // has handled the button.
            EngineLoop.ClickButton(button);
            EngineLoop.Frame();
            EngineLoop.Frame();
        }

        static bool Shown(string text) => EngineLoop.guiTexts.Contains(text);

        static string Persistent(string name) => Path.Combine(Application.persistentDataPath, name);

        /// <summary>
        /// The console's file for the current local day, named with a yyyyMMdd stamp under logs in
        /// the persistent data folder.
        /// </summary>
        static string DayLog => Persistent("logs/log_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");

        // Answers each request line that reaches it through the proxy setting with answer(request line, body).
        void ServeThroughProxy(Func<string, string, string> answer)
        {
            server.Start();
            // The proxy is taken from http_proxy, so every request the app makes, whatever its
            // host, arrives at this listener.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port);
            WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
            Task.Run(() =>
            {
                while (true)
                {
                    // Connections are handled one at a time; each gets one reply and is closed,
                    // which matches the Connection: close header.
                    using (TcpClient client = server.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        string head = "";
                        // The header is read byte by byte up to the blank line, so nothing of the
                        // body is consumed early.
                        while (!head.EndsWith("\r\n\r\n"))
                        {
                            head += (char)stream.ReadByte();
                        }
                        Match length = Regex.Match(head, @"Content-Length: (\d+)", RegexOptions.IgnoreCase);
                        // The body length comes from Content-Length, matched case-insensitively,
                        // and is zero when the header is absent; the loop keeps reading until the
                        // body is full.
                        var body = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                        for (int read = 0; read < body.Length; read += stream.Read(body, read, body.Length - read))
                        {
                        }
                        // The request line is the text before the first CR; through a proxy it
                        // holds the absolute URL, which is why the upload test expects the method
                        // followed by a full URL.
                        string line = head.Substring(0, head.IndexOf('\r'));
                        lock (server)
                        {
                            requests += line + "\n";
                        }
                        byte[] reply = Encoding.UTF8.GetBytes(answer(line, Encoding.UTF8.GetString(body)));
                        // Every request gets status 200 with the exact length of the callback's
                        // answer.
                        byte[] header = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nConnection: close\r\nContent-Length: " + reply.Length + "\r\n\r\n");
                        stream.Write(header, 0, header.Length);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            });
        }

        [Fact]
        public void ConsoleCatchesEveryLogWritesItToTheDayFileAndClears()
        {
            StartApp();
            Debug.LogWarning("cue chalk low");
            EngineLoop.Frame();
            // With only a warning logged, the console draws the caption "展开".
            Assert.True(Shown("展开"));

            Debug.LogError("table missing");
            EngineLoop.Frame();
            // An error makes it draw "收起", the error text followed by a blank line, the warning
            // line and an error count of 1.
            Assert.True(Shown("收起"));
            Assert.Contains(EngineLoop.guiTexts, t => t.StartsWith("table missing\r\n\r\n"));
            Assert.Contains(EngineLoop.guiTexts, t => t.EndsWith(" Warning] cue chalk low"));
            Assert.True(Shown("Error [1]"));
            // The file may be written after a delay, so the test waits up to 5 seconds; each level
            // is marked by one letter (E, W, D), and the D line comes from the version script run
            // at start.
            Assert.True(EngineLoop.RunUntil(() => ReadShared(DayLog).Contains(" E] table missing"), 5f));
            Assert.Contains(" W] cue chalk low", ReadShared(DayLog));
            Assert.Contains(" D] Version 1.0.0, support 1.0.0", ReadShared(DayLog));

            Click("清除日志");
            // Clearing resets all three counters to 0 and removes the captured texts.
            Assert.True(Shown("Info [0]") && Shown("Warning [0]") && Shown("Error [0]"));
            Assert.DoesNotContain(EngineLoop.guiTexts, t => t.Contains("table missing"));
        }

        static string ReadShared(string path)
        {
            // FileShare.ReadWrite lets the file be read while the console still has it open for
            // writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return new StreamReader(stream).ReadToEnd();
            }
        }

        [Fact]
        public void StartOpensTheConsoleOnlyInDevelopmentBuilds()
        {
            // isDebugBuild is static, so finally restores it for the tests that run later.
            Debug.isDebugBuild = false;
            try
            {
                StartApp();
                Assert.Null(GameObject.Find("_debug"));
                Assert.Empty(EngineLoop.guiTexts);
            }
            finally
            {
                Debug.isDebugBuild = true;
            }
        }

        [Fact]
        public void TitleReadsTheVersionFromLuaAndNetworkTabTheConnection()
        {
            StartApp();
            // Waits 1.1 seconds so the console refreshes its title and connection state at least
            // once.
            EngineLoop.Run(1.1f);
            Assert.True(Shown("本地_2.1.5.1.0.0_1.0.0"));
            Click("展开");
            Click("Network");
            Assert.True(Shown("连接服务器：<color=#FF0000>未连接</color>"));

            // Defining Network.IsConnected to return true flips the tab to the green connected
            // text after the next refresh.
            Manager<LuaManager>().DoString<object>("Network = { IsConnected = function() return true end }");
            EngineLoop.Run(1.1f);
            Assert.True(Shown("连接服务器：<color=#00FF00>已连接</color>"));
        }

        [Fact]
        public void HotfixDownloadsChangedFilesInsideTheResourceFolderAndWritesTheNewList()
        {
            // The last entry points above the resource folder and must be refused; Same.lua keeps
            // its version 1, Old.lua moves from 2 to 3 and New.lua is new.
            string list = "/lua/Same.lua|1\n/lua/Old.lua|3\n/lua/New.lua|4\n/../outside.txt|5\n";
            // The list file gets the list; every other request gets "fetched" plus its URL, so
            // each downloaded file ends with its own path.
            ServeThroughProxy((line, body) => line.Contains("/data_v5.txt") ? list : "fetched " + line.Split(' ')[1]);
            StartApp();
            File.WriteAllText(Persistent("files.txt"), "/lua/Same.lua|1\n/lua/Old.lua|2\n");
            Click("展开");

            Click("Hotfix");
            // Three entries differ from files.txt, one of them is refused, so the console reports
            // 2 of 3 done.
            Assert.True(EngineLoop.RunUntil(() => Shown("完成2/3"), 10f));
            Assert.EndsWith("/lua/Old.lua", File.ReadAllText(Persistent("lua/Old.lua")));
            Assert.EndsWith("/lua/New.lua", File.ReadAllText(Persistent("lua/New.lua")));
            Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "../outside.txt")));
            Assert.True(Logged("Hotfix file outside resource folder: /../outside.txt"));
            // The new files.txt holds only the accepted entries, Same.lua is never requested, and
            // the app is not asked to quit.
            Assert.Equal("/lua/Same.lua|1\n/lua/Old.lua|3\n/lua/New.lua|4\n", File.ReadAllText(Persistent("files.txt")));
            Assert.DoesNotContain("Same.lua", requests);
            Assert.False(EngineLoop.quitRequested);

            // With the list now matching files.txt, a second hotfix run shows "无更新" once the
            // button is back.
            list = "/lua/Same.lua|1\n/lua/Old.lua|3\n/lua/New.lua|4\n";
            Assert.True(EngineLoop.RunUntil(() => Shown("Hotfix"), 5f));
            Click("Hotfix");
            Assert.True(EngineLoop.RunUntil(() => Shown("无更新"), 5f));
        }

        [Fact]
        public void UploadPostsTheLogAsAFormAndShowsTheAnswerOrTheMissingFile()
        {
            StartApp();
            // Without the day file, the upload draws "日志文件不存在" and sends nothing.
            File.Delete(DayLog);
            Click("展开");
            Click("上传日志");
            Assert.True(Shown("日志文件不存在"));

            string form = null;
            ServeThroughProxy((line, body) =>
            {
                form = line + "\n" + body;
                return "stored";
            });
            // The engine is reset and started again with the proxy in place, so a fresh console
            // writes the day file used for the upload.
            ResetEngine();
            StartApp();
            Debug.Log("before upload");
            Click("展开");
            Assert.True(EngineLoop.RunUntil(() => ReadShared(DayLog).Contains("before upload"), 5f));
            Click("上传日志");
            Assert.True(EngineLoop.RunUntil(() => Shown("stored"), 10f));
            Assert.StartsWith("POST http://hotfix.example:30001/upload/ ", form);
            // The upload is a multipart form whose package field holds a dotted name, whose
            // fileName field ends in _log.txt and whose file part carries the log's lines.
            Assert.Matches("name=\"package\"\r\n\r\n[\\w.]+\r\n", form);
            Assert.Matches("name=\"fileName\"\r\n\r\n.+_.+_log.txt\r\n", form);
            Assert.Contains("D] before upload", form);
        }

        [Fact]
        public void HostSwitchRewritesTheUrlsOnlyOnTheLoginScreen()
        {
            StartApp();
            Manager<LuaManager>().DoString<object>("Http = { UpdateHttp = function() XDebug.Log('urls updated') end }");
            Click("展开");
            try
            {
                // Before a LoginView exists, clicking Local does not call Http.UpdateHttp.
                Click("Local");
                Assert.True(Shown("Local"));
                Assert.False(Logged("urls updated"));

                new GameObject("LoginView");
                Click("Local");
                Click("Online");
                Assert.Equal("http://api.example/india_ucenter/web/api.php", AppConfig.HttpUrl);
                Assert.Equal("http://api.example/india_ucenter/web/report.php", AppConfig.ReportUrl);
                // Once LoginView exists, Local and Online each call Http.UpdateHttp, so the line
                // is logged twice, and Online rewrites both URLs.
                Assert.Equal(2, logs.FindAll(l => l == "Log: urls updated").Count);
                Assert.True(Shown("Local") && Shown("本地_2.1.5.1.0.0_1.0.0"));
            }
            finally
            {
                // The URLs are static, so finally restores them for later tests.
                AppConfig.HttpUrl = "http://api.example/api.php";
                AppConfig.ReportUrl = "http://api.example/report.php";
            }
        }

        public override void Dispose()
        {
            // Base cleanup runs first; then the listener and the process-wide proxy settings are
            // put back.
            base.Dispose();
            server.Stop();
            Environment.SetEnvironmentVariable("http_proxy", null);
            WebRequest.DefaultWebProxy = proxy;
        }
    }
}
