/*
 * Exercises texture loading against a small in-process HTTP server that serves one fixed PNG and
 * counts requests per path, so the tests can tell cache hits from fresh fetches. Photos show a
 * pool placeholder first, then share one download among loaders on the same url and report success
 * or failure to Lua callbacks. Loaders reuse cached textures at once until enough newer urls push
 * unused ones out. The mask test checks which blocks of a clip texture turn transparent. The
 * server starts lazily on the first Url call and is closed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Framework;
using LuaInterface;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TextureTests : AppTest
    {
        // A real 2x3 PNG.
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAADCAIAAAA2iEnWAAAAEElEQVR4nGP4z8AARAwoFABE0AX7pM/egAAAAABJRU5ErkJggg==");

        /// <summary>
        /// Created with the fixture but only started inside Url, so Dispose closes it only when
        /// root shows the server actually came up.
        /// </summary>
        readonly HttpListener http = new HttpListener();
        /// <summary>
        /// Request counts keyed by absolute path such as "/a.png". The listener thread writes them
        /// and test code reads them, so every access takes the lock.
        /// </summary>
        readonly Dictionary<string, int> hits = new Dictionary<string, int>();
        /// <summary>
        /// Null until the first Url call; after that it holds the base address, ending in a slash.
        /// </summary>
        string root;

        // Serves the PNG for any path but /missing* (404), counting the requests per path.
        string Url(string path)
        {
            if (root == null)
            {
                // Binding to port 0 lets the operating system pick a free loopback port. The
                // TcpListener is stopped right away so the HttpListener can claim that port.
                var tcp = new TcpListener(IPAddress.Loopback, 0);
                tcp.Start();
                root = "http://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port + "/";
                tcp.Stop();
                http.Prefixes.Add(root);
                http.Start();
                // Serves one request at a time forever. When Dispose closes the listener,
                // GetContext throws and the empty catch ends the thread. IsBackground keeps the
                // thread from holding the test process open.
                new Thread(() =>
                {
                    try
                    {
                        for (;;)
                        {
                            HttpListenerContext context = http.GetContext();
                            string name = context.Request.Url.AbsolutePath;
                            lock (hits)
                            {
                                // Hits takes the same lock again; this works because C# monitors
                                // are reentrant on one thread.
                                hits[name] = Hits(name) + 1;
                            }
                            if (name.StartsWith("/missing"))
                            {
                                context.Response.StatusCode = 404;
                            }
                            else
                            {
                                context.Response.ContentLength64 = Png.Length;
                                context.Response.OutputStream.Write(Png, 0, Png.Length);
                            }
                            // Closing the response sends it, including a 404 with no body.
                            context.Response.Close();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }) { IsBackground = true }.Start();
            }
            // For example, Url("a.png") yields root plus "a.png", which the server sees as the
            // path "/a.png".
            return root + path;
        }

        int Hits(string name)
        {
            lock (hits)
            {
                return hits.TryGetValue(name, out int n) ? n : 0;
            }
        }

        public override void Dispose()
        {
            if (root != null)
            {
                http.Close();
            }
            base.Dispose();
        }

        /// <summary>
        /// Each call creates a new GameObject, so several loaders can request the same url
        /// independently.
        /// </summary>
        static UITextureLoader Loader(string url)
        {
            var loader = new GameObject("Icon").AddComponent<UITextureLoader>();
            loader.SetImage(url);
            return loader;
        }

        [Fact]
        public void PhotosShowThePoolImageThenShareOneFetchAndTellLuaTheResult()
        {
            StartApp();
            // Replaces the pool with two distinct 1x1 textures so the asserts can tell which
            // placeholder each photo picked. The next line reads the same array back through the
            // static imagePool.
            Manager<ResManager>().GetPrefab("TexturePool").AddComponent<UITexturePool>().images = new Texture[] { new Texture2D(1, 1), new Texture2D(1, 1) };
            Texture[] pool = UITexturePool.imagePool.images;
            // Builds a Lua callback that logs its tag, the url and the success flag, for example
            // "Log: A <url> true".
            LuaFunction Say(string who) => Manager<LuaManager>().DoString<LuaFunction>("return function(url, ok) XDebug.Log('" + who + " ' .. url .. ' ' .. tostring(ok)) end");
            string url = Url("a.png"), missing = Url("missing.png");
            var a = new GameObject("PhotoA").AddComponent<UIUserPhoto>();
            var b = new GameObject("PhotoB").AddComponent<UIUserPhoto>();
            var c = new GameObject("PhotoC").AddComponent<UIUserPhoto>();

            a.SetPhoto("2", url, Say("A"));
            b.SetPhoto("head", url, Say("B"));
            c.SetImage(missing, Say("C"));
            // Before any download finishes, id "2" shows pool[1] and "head" shows pool[0].
            Assert.Same(pool[1], a.GetTexture());
            Assert.Same(pool[0], b.GetTexture());
            Assert.True(EngineLoop.RunUntil(() => Logged("A " + url) && Logged("C " + missing)));
            // Two photos on the same url caused only one request, and both end up holding the same
            // 2x3 texture.
            Assert.Equal(1, Hits("/a.png"));
            Assert.Same(a.GetTexture(), b.GetTexture());
            Assert.Equal(2, a.GetTexture().width);
            Assert.Equal(3, a.GetTexture().height);
            // Single checks that each callback fired exactly once despite the shared fetch.
            Assert.Single(logs.FindAll(l => l == "Log: A " + url + " true"));
            Assert.Single(logs.FindAll(l => l == "Log: B " + url + " true"));
            Assert.True(Logged("Log: C " + missing + " false"));
            Assert.Null(c.GetTexture());

            // LoadPhoto on an already loaded url issues a second request instead of reusing the
            // earlier result.
            a.LoadPhoto(url);
            Assert.True(EngineLoop.RunUntil(() => Hits("/a.png") == 2));
        }

        [Fact]
        public void CachedTexturesServeNewLoadersAtOnceUntilUnusedOnesAreEvictedPast100()
        {
            UITextureLoader keep = Loader(Url("keep.png")), drop = Loader(Url("drop.png"));
            // Waits for both fetches. keep stays alive while drop is destroyed, so drop's texture
            // stays cached but unused.
            Assert.True(EngineLoop.RunUntil(() => keep.GetTexture() != null && drop.GetTexture() != null));
            UnityEngine.Object.Destroy(drop.gameObject);
            UITextureLoader probe = Loader(Url("drop.png"));
            // A new loader on drop.png gets its texture synchronously from the cache, without
            // running a frame.
            Assert.NotNull(probe.GetTexture());
            UnityEngine.Object.Destroy(probe.gameObject);
            // Unity applies Destroy at the end of a frame, so this frame releases both destroyed
            // loaders before the eviction loop starts.
            EngineLoop.Frame();

            // One at a time: Mono's HttpWebRequest stalls with a hundred requests in flight.
            for (int i = 0; i < 100; i++)
            {
                // Each new url adds one cached texture. After these hundred, the unused drop.png
                // entry is gone, while textures still held by live loaders remain.
                UITextureLoader loader = Loader(Url(i + ".png"));
                Assert.True(EngineLoop.RunUntil(() => loader.GetTexture() != null));
            }
            probe = Loader(Url("drop.png"));
            // No texture yet means drop.png missed the cache. The hit count of 2 below confirms it
            // was fetched again, while keep.png stays at 1.
            Assert.Null(probe.GetTexture());
            Assert.NotNull(Loader(Url("keep.png")).GetTexture());
            // 0.png is the oldest of the hundred but is still served at once, because its loader
            // is still alive.
            Assert.NotNull(Loader(Url("0.png")).GetTexture());
            Assert.True(EngineLoop.RunUntil(() => probe.GetTexture() != null));
            Assert.Equal(2, Hits("/drop.png"));
            Assert.Equal(1, Hits("/keep.png"));

            // A loader that switches away leaves its fetch to the loader queued on the same url.
            UITextureLoader first = Loader(Url("switch.png")), queued = Loader(Url("switch.png"));
            // first switches away while its switch.png fetch is pending. queued, waiting on the
            // same url, still receives its texture, and first gets other.png.
            first.SetImage(Url("other.png"));
            Assert.True(EngineLoop.RunUntil(() => queued.GetTexture() != null && first.GetTexture() != null));
        }

        [Fact]
        public void MaskHidesAndShowsBlocksCountingRowsFromTheTopAndResets()
        {
            var go = new GameObject("Mask");
            go.SetActive(false);
            var mask = go.AddComponent<UITextureMask>();
            mask.rowNum = 2;
            mask.columnNum = 4;
            mask.width = 40;
            mask.height = 20;
            go.SetActive(true);
            // A 40x20 clip texture split into 2 rows by 4 columns makes each block 10x10 pixels,
            // and every block starts fully opaque.
            Texture2D tex = go.GetComponent<UIPanel>().clipTexture;
            Assert.Equal(40, tex.width);
            Assert.Equal(1f, tex.GetPixel(0, 0).a);

            // Hiding row 1, column 2 clears x 10..19. Rows count from the top, so in Unity's
            // bottom-up pixel coordinates row 1 is y 10..19, and the neighbouring pixels stay
            // opaque.
            mask.UpdateMaskTexture(1, 2, false);
            Assert.Equal(0f, tex.GetPixel(10, 19).a);
            Assert.Equal(0f, tex.GetPixel(19, 10).a);
            Assert.Equal(1f, tex.GetPixel(9, 19).a);
            Assert.Equal(1f, tex.GetPixel(20, 19).a);
            Assert.Equal(1f, tex.GetPixel(15, 9).a);
            // Passing true shows the same block again.
            mask.UpdateMaskTexture(1, 2, true);
            Assert.Equal(1f, tex.GetPixel(15, 15).a);
            // Row 2, column 4 is the bottom-right block, covering x 30..39 and y 0..9.
            mask.UpdateMaskTexture(2, 4, false);
            Assert.Equal(0f, tex.GetPixel(39, 0).a);
            // Row 3 is outside the two rows, so the call only logs an error.
            mask.UpdateMaskTexture(3, 1, false);
            Assert.True(Logged("Error: Illegal row or column"));
            // Reset makes every block opaque again, including the one hidden at x 39, y 0.
            mask.Reset();
            Assert.Equal(1f, tex.GetPixel(39, 0).a);
        }
    }
}
