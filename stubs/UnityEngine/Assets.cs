// Stand-in for Unity's UnityEngine (AssetBundle, TextAsset, Texture2D, Material, Resources, WWW, SceneManager): a plain replacement so the game's scripts run outside Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace UnityEngine
{
    // Done in the frame after the one it was made in.
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Progress here only ever jumps from 0 to 1, and completion comes one frame later; Unity's
        /// operations report intermediate progress while loading.
        /// </summary>
        readonly int frame = EngineLoop.frameCount;

        public bool isDone => EngineLoop.frameCount > frame;

        public float progress => isDone ? 1f : 0f;
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset)
        {
            this.asset = asset;
        }

        public Object asset { get; }
    }

    // A bundle file is a zip; each entry is an asset named by its file name (with or without extension).
    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly List<Object> loaded = new List<Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            try
            {
                var bundle = new AssetBundle { name = Path.GetFileName(path) };
                using (ZipArchive zip = ZipFile.OpenRead(path))
                {
                    foreach (var e in zip.Entries.Where(e => e.Name != ""))
                    {
                        using (var s = e.Open())
                        using (var m = new MemoryStream())
                        {
                            s.CopyTo(m);
                            bundle.entries[e.Name] = m.ToArray();
                        }
                    }
                }
                return bundle;
            }
            catch (Exception e)
            {
                Debug.LogError("Unable to open archive file: " + path + " (" + e.Message + ")");
                return null;
            }
        }

        public T LoadAsset<T>(string name) where T : Object => Load(name, typeof(T)) as T;

        /// <summary>
        /// The asset is loaded at once, before the request exists, and only isDone waits for the
        /// next frame, whereas Unity loads in the background.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync(string name, Type type) => new AssetBundleRequest(Load(name, type));

        // true also destroys the assets loaded from it.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                loaded.ForEach(DestroyImmediate);
            }
            DestroyImmediate(this);
        }

        // TextAsset, AssetBundleManifest (lines "bundle: dep dep"), GameObject or Object (an empty asset object) or AudioClip.
        Object Load(string name, Type type)
        {
            string key = entries.ContainsKey(name) ? name
                : entries.Keys.FirstOrDefault(k => string.Equals(Path.GetFileNameWithoutExtension(k), name, StringComparison.OrdinalIgnoreCase));
            byte[] data = key == null ? null : entries[key];
            // Any other type, such as Texture2D or Material, gives null in this stub, while Unity
            // returns the asset if the bundle holds one of that type.
            Object asset = data == null ? null
                : type == typeof(TextAsset) ? new TextAsset(TextAsset.Decode(data))
                : type == typeof(AssetBundleManifest) ? new AssetBundleManifest(TextAsset.Decode(data))
                : type == typeof(GameObject) || type == typeof(Object) ? Prefab(name, key, data)
                : type == typeof(AudioClip) ? new AudioClip() : (Object)null;
            if (asset != null)
            {
                asset.name = name;
                loaded.Add(asset);
            }
            return asset;
        }

        // Art is a blank placeholder: an entry "<name>.atlas" (lines "sprite x y width height") gives a prefab that
        // carries a UIAtlas holding those sprites.
        static GameObject Prefab(string name, string key, byte[] data)
        {
            var prefab = new GameObject(name) { asset = true };
            if (key.EndsWith(".atlas", StringComparison.OrdinalIgnoreCase))
            {
                prefab.AddComponent<UIAtlas>().spriteList = TextAsset.Decode(data).Split('\n')
                    .Select(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Where(f => f.Length == 5)
                    .Select(f => new UISpriteData { name = f[0], x = int.Parse(f[1]), y = int.Parse(f[2]), width = int.Parse(f[3]), height = int.Parse(f[4]) })
                    .ToList();
            }
            return prefab;
        }
    }

    public class AssetBundleManifest : Object
    {
        readonly Dictionary<string, string[]> dependencies = new Dictionary<string, string[]>();

        internal AssetBundleManifest(string text)
        {
            foreach (var line in text.Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    dependencies[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                }
            }
        }

        public string[] GetAllDependencies(string assetBundleName) => dependencies.TryGetValue(assetBundleName, out string[] d) ? d : new string[0];
    }

    public class TextAsset : Object
    {
        internal TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }

        // UTF-8, a byte order mark dropped.
        internal static string Decode(byte[] data)
        {
            using (var reader = new StreamReader(new MemoryStream(data), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Nothing is freed here, and the returned operation just completes next frame; Unity
        /// unloads assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();

        /// <summary>
        /// Only an AudioClip changes, and only its load state; any other asset is left as it is,
        /// while Unity frees the asset's loaded data.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            if (assetToUnload is AudioClip clip)
            {
                clip.state = AudioDataLoadState.Unloaded;
            }
        }
    }

    // Downloads on a worker thread with WebRequest: http(s) (Mono honours http_proxy), file:// and plain paths.
    public class WWW
    {
        volatile bool done;
        long read, length = -1;
        byte[] data;
        string failure;

        public WWW(string url)
        {
            new Thread(() => Download(url)) { IsBackground = true }.Start();
        }

        public bool isDone => done;

        // Null on success; "404 Not Found" for an HTTP error status.
        public string error => done ? failure : null;

        public byte[] bytes => done && data != null ? data : new byte[0];

        public string text => TextAsset.Decode(bytes);

        public float progress => done ? 1f : length > 0 ? (float)Interlocked.Read(ref read) / length : 0f;

        // Lets go of the downloaded bytes.
        public void Dispose()
        {
            // Unlike Unity's Dispose, this does not abort the download: the worker thread keeps
            // running and can still set data afterwards.
            data = null;
        }

        void Download(string url)
        {
            try
            {
                WebRequest request = WebRequest.Create(url.Contains("://") ? new Uri(url) : new Uri(Path.GetFullPath(url)));
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (var memory = new MemoryStream())
                {
                    length = response.ContentLength;
                    var buffer = new byte[16384];
                    for (int n; (n = stream.Read(buffer, 0, buffer.Length)) > 0; Interlocked.Add(ref read, n))
                    {
                        memory.Write(buffer, 0, n);
                    }
                    data = memory.ToArray();
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse r)
            {
                failure = (int)r.StatusCode + " " + Regex.Replace(r.StatusCode.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
            done = true;
        }
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        ARGB32 = 5
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public class Texture : Object
    {
        public int width { get; internal set; }

        public int height { get; internal set; }

        public TextureWrapMode wrapMode { get; set; }
    }

    // Pixels are a Color array, made on first use (coordinates clamped).
    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        /// <summary>
        /// The format and mip chain are ignored; pixels are always a Color array.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        Color[] Pixels => pixels ?? (pixels = new Color[width * height]);

        /// <summary>
        /// Coordinates are always clamped, whatever wrapMode says; Unity's GetPixel repeats them
        /// when wrapMode is Repeat.
        /// </summary>
        int Index(int x, int y) => Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1);

        public Color GetPixel(int x, int y) => Pixels[Index(x, y)];

        public void SetPixel(int x, int y, Color color) => Pixels[Index(x, y)] = color;

        /// <summary>
        /// Empty in this stub; Unity uploads the set pixels to the GPU here.
        /// </summary>
        public void Apply()
        {
        }

        internal void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = null;
        }
    }

    public static class ImageConversion
    {
        // Only the size is read, from a PNG (IHDR) or JPEG (SOFn) header; the pixels stay blank.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            int w = 0, h = 0, n = data?.Length ?? 0;
            if (n >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                w = BigEndian(data, 16, 4);
                h = BigEndian(data, 20, 4);
            }
            else if (n >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int p = 2; p + 8 < n && data[p] == 0xFF; p += 2 + BigEndian(data, p + 2, 2))
                {
                    int marker = data[p + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = BigEndian(data, p + 5, 2);
                        w = BigEndian(data, p + 7, 2);
                        break;
                    }
                }
            }
            if (w <= 0 || h <= 0)
            {
                return false;
            }
            tex.Resize(w, h);
            return true;
        }

        static int BigEndian(byte[] data, int at, int size)
        {
            int v = 0;
            for (int i = 0; i < size; i++)
            {
                v = v << 8 | data[at + i];
            }
            return v;
        }
    }

    // Holds textures, floats and colours by property name.
    public class Material : Object
    {
        readonly Dictionary<string, object> values;

        public Material(Material source = null)
        {
            values = source == null ? new Dictionary<string, object>() : new Dictionary<string, object>(source.values);
            name = source?.name;
        }

        public Texture mainTexture
        {
            get { return values.TryGetValue("_MainTex", out object t) ? t as Texture : null; }
            set { values["_MainTex"] = value; }
        }

        public void SetTexture(string name, Texture value) => values[name] = value;

        public void SetFloat(string name, float value) => values[name] = value;

        public void SetColor(string name, Color value) => values[name] = value;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal Scene(int buildIndex)
        {
            this.buildIndex = buildIndex;
        }

        public int buildIndex { get; }

        /// <summary>
        /// Unity gives the scene asset's name; here the name is built from the build index, such as
        /// "Scene2".
        /// </summary>
        public string name => "Scene" + buildIndex;
    }

    // Bookkeeping only: scene 0 is loaded at start.
    public static class SceneManager
    {
        static readonly List<Scene> loaded = new List<Scene> { new Scene(0) };

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                loaded.Clear();
            }
            loaded.Add(new Scene(sceneBuildIndex));
            return new AsyncOperation();
        }

        public static Scene GetSceneAt(int index) => loaded[index];

        /// <summary>
        /// Only reports whether the scene is in the loaded list; this stub keeps no active scene.
        /// </summary>
        public static bool SetActiveScene(Scene scene) => loaded.Contains(scene);

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            loaded.RemoveAll(s => s.buildIndex == sceneBuildIndex);
            return new AsyncOperation();
        }

        internal static void Reset()
        {
            loaded.Clear();
            loaded.Add(new Scene(0));
        }
    }
}
