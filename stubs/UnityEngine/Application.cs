// Stand-in for Unity's UnityEngine (Application, Debug, PlayerPrefs, Screen, SystemInfo, Profiler): a plain replacement so the game's scripts run outside Unity.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        Android = 11,
        LinuxPlayer = 13
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void Raise(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        static string persistentPath;

        // Settable in the stand-in, for the host and tests.
        public static string persistentDataPath
        {
            // Defaults to ~/.local/share/unity-standin/Game with no company folder, whereas
            // Unity's Linux player uses a unity3d folder under the config directory with the
            // company and product names.
            get { return persistentPath ?? (persistentPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local/share/unity-standin", productName)); }
            set { persistentPath = value; }
        }

        public static string streamingAssetsPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets");

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        public static int targetFrameRate { get; set; } = -1;

        // From the UI culture; the invariant culture (LANG=C) counts as English.
        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo c = CultureInfo.CurrentUICulture;
                if (c.Name.StartsWith("zh"))
                {
                    return Regex.IsMatch(c.Name, "Hant|TW|HK|MO") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                }
                string english = c.Name == "" ? "English" : (c.IsNeutralCulture ? c : c.Parent).EnglishName.Split(' ')[0];
                return Enum.TryParse(english, out SystemLanguage language) ? language : SystemLanguage.Unknown;
            }
        }

        /// <summary>
        /// Always reports a local network, whereas Unity reports the device's actual connection.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// productName, companyName, version and identifier are fixed strings here, whereas Unity
        /// takes them from the Player settings.
        /// </summary>
        public static string productName => "Game";

        public static string companyName => "DefaultCompany";

        public static string version => "1.0";

        public static string identifier => "com.example.game";

        public static string unityVersion => "2019.4.40f1";

        // Only recorded (EngineLoop.quitRequested); the process goes on.
        public static void Quit() => EngineLoop.quitRequested = true;
    }

    public static class Debug
    {
        // A development build unless the host says otherwise.
        public static bool isDebugBuild { get; set; } = true;

        public static void Log(object message) => Write(message, LogType.Log);

        public static void LogWarning(object message) => Write(message, LogType.Warning);

        public static void LogError(object message) => Write(message, LogType.Error);

        internal static void LogException(Exception e) => Write(e.GetType().Name + ": " + e.Message, LogType.Exception, e.StackTrace);

        /// <summary>
        /// Does nothing here, whereas in Unity it pauses the Editor.
        /// </summary>
        public static void Break()
        {
        }

        static void Write(object message, LogType type, string stackTrace = null)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Application.Raise(text, stackTrace ?? new StackTrace(2).ToString(), type);
        }
    }

    // Kept in "<persistentDataPath>.prefs", beside (not inside) the data folder the app deletes on first start.
    // One "type<TAB>key<TAB>value" line per key, written on every change.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        static string Store => Application.persistentDataPath.TrimEnd('/', '\\') + ".prefs";

        static Dictionary<string, object> Values
        {
            get
            {
                if (Store != loadedFrom)
                {
                    loadedFrom = Store;
                    values = new Dictionary<string, object>();
                    foreach (var f in (File.Exists(Store) ? File.ReadAllLines(Store) : new string[0]).Select(l => l.Split('\t')).Where(f => f.Length == 3))
                    {
                        string v = Regex.Unescape(f[2]);
                        values[Regex.Unescape(f[1])] = f[0] == "i" ? int.Parse(v) : f[0] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
                    }
                }
                return values;
            }
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

        public static void SetInt(string key, int value) => Set(key, value);

        public static void SetFloat(string key, float value) => Set(key, value);

        public static void SetString(string key, string value) => Set(key, value);

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
            Save();
        }

        static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        public static void Save()
        {
            var lines = Values.Select(kv => (kv.Value is int ? "i\t" : kv.Value is float ? "f\t" : "s\t") + Escape(kv.Key) + "\t"
                + Escape(kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : kv.Value.ToString()));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(Store)));
            File.WriteAllLines(Store, lines);
        }
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public struct Resolution
    {
        public int width, height;

        public override string ToString() => width + " x " + height;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// Width, height and dpi are fixed at 1280, 720 and 96 here whatever the display, whereas
        /// Unity reports the real screen.
        /// </summary>
        public static int width => 1280;

        public static int height => 720;

        public static float dpi => 96f;

        public static Resolution currentResolution => new Resolution { width = width, height = height };

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName)).Select(b => b.ToString("x2")));

        public static string operatingSystem => Environment.OSVersion.ToString();

        /// <summary>
        /// A fixed 4096 here, whereas Unity reports the machine's actual RAM in megabytes.
        /// </summary>
        public static int systemMemorySize => 4096;

        public static string processorType => "Generic CPU";

        public static int processorCount => Environment.ProcessorCount;

        public static string graphicsDeviceName => "Null Device";

        /// <summary>
        /// A string here, whereas in Unity this property is of the GraphicsDeviceType enum.
        /// </summary>
        public static string graphicsDeviceType => "Null";

        public static int graphicsMemorySize => 0;

        public static int graphicsDeviceID => 0;

        public static string graphicsDeviceVendor => "None";

        public static int graphicsDeviceVendorID => 0;

        public static string deviceModel => "PC";

        public static string deviceName => Environment.MachineName;

        public static string deviceType => "Desktop";
    }
}

namespace UnityEngine.Profiling
{
    // Figures from the .NET GC and the process working set.
    public static class Profiler
    {
        static long WorkingSet => System.Diagnostics.Process.GetCurrentProcess().WorkingSet64;

        public static long GetTotalReservedMemoryLong() => WorkingSet;

        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);

        public static long GetTotalUnusedReservedMemoryLong() => Math.Max(0, WorkingSet - GC.GetTotalMemory(false));

        /// <summary>
        /// Heap size and used size give the same GC figure here, so they never differ the way
        /// Unity's reserved heap and its used part can.
        /// </summary>
        public static long GetMonoHeapSizeLong() => GC.GetTotalMemory(false);

        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
    }
}
