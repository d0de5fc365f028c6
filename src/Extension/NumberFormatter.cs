using System;
using System.Globalization;
using UnityEngine;
using Framework;

namespace Extension
{
    /// <summary>
    /// App paths, managers and text formatting.
    /// </summary>
    public static class NumberFormatter
    {
        public static string GetPersistentDataPath()
        {
            return Application.persistentDataPath + "/";
        }

        public static string GetStreamingAssetsPath()
        {
            return Application.streamingAssetsPath + "/";
        }

        /// <summary>
        /// Where the resource package is extracted.
        /// </summary>
        public static string AppContentPath()
        {
            return GetPersistentDataPath();
        }

        public static string GetResourcePath()
        {
            return AppContentPath();
        }

        /// <summary>
        /// Byte count as text, e.g. "512B", "1.5KB", "2.3MB".
        /// </summary>
        public static string FileSize(float size)
        {
            if (size < 1024f)
            {
                return size.ToString("0", CultureInfo.InvariantCulture) + "B";
            }
            if (size < 1024f * 1024f)
            {
                return (size / 1024f).ToString("0.#", CultureInfo.InvariantCulture) + "KB";
            }
            return (size / (1024f * 1024f)).ToString("0.#", CultureInfo.InvariantCulture) + "MB";
        }

        public static string FormatMoney(long money)
        {
            return money.ToCurrencyString();
        }

        /// <summary>
        /// Hex colour with or without '#'; white when it cannot be parsed.
        /// </summary>
        public static Color ParseColor(string s)
        {
            Color color;
            if (!string.IsNullOrEmpty(s) && s[0] != '#')
            {
                s = "#" + s;
            }
            return ColorUtility.TryParseHtmlString(s, out color) ? color : Color.white;
        }

        /// <summary>
        /// Frees what the left scene no longer uses.
        /// </summary>
        public static void ClearScene()
        {
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        public static ResManager GetResManager()
        {
            return AppSystem.Instance.GetManager<ResManager>();
        }

        public static LuaManager GetLuaManager()
        {
            return AppSystem.Instance.GetManager<LuaManager>();
        }
    }
}
