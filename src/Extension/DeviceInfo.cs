/*
 * Reads device, language, screen and network values from Unity and wraps PlayerPrefs, which also
 * holds the generated device id. Every method is static and reads Unity's current state on each
 * call. Only GetDeviceUdid keeps a value of its own: it writes the value through SetPlayerPref, so
 * it is saved at once and reused on later runs.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Extension
{
    /// <summary>
    /// Device values for Lua and the debug view.
    /// </summary>
    public static class DeviceInfo
    {
        /// <summary>
        /// Changing this key makes every install generate a new id on its next call to
        /// GetDeviceUdid.
        /// </summary>
        private const string UdidKey = "device_udid";

        public static string GetDeviceUuid()
        {
            return SystemInfo.deviceUniqueIdentifier;
        }

        /// <summary>
        /// Generated on first use and kept in PlayerPrefs.
        /// </summary>
        public static string GetDeviceUdid()
        {
            string udid = GetPlayerPref(UdidKey);
            // PlayerPrefs.GetString reads a missing key back as an empty string. So the first call
            // on an install, or the first call after DeletePlayerPref(UdidKey), makes a new id.
            if (string.IsNullOrEmpty(udid))
            {
                // The "N" format gives 32 hex digits without hyphens.
                udid = Guid.NewGuid().ToString("N");
                SetPlayerPref(UdidKey, udid);
            }
            return udid;
        }

        /// <summary>
        /// Empty: no SIM.
        /// </summary>
        public static string GetImsi()
        {
            return string.Empty;
        }

        /// <summary>
        /// Empty: no channel.
        /// </summary>
        public static string GetAppChannel()
        {
            return string.Empty;
        }

        /// <summary>
        /// Empty: no push service.
        /// </summary>
        public static string GetPushToken()
        {
            return string.Empty;
        }

        public static string GetLanguage()
        {
            return Application.systemLanguage.ToString();
        }

        /// <summary>
        /// Two-letter code of the system language, "en" when unknown.
        /// </summary>
        public static string GetLanguageCode()
        {
            string language = GetLanguage();
            // Unity's ChineseSimplified and ChineseTraditional match no culture's English name in
            // the loop below, so every Chinese variant is mapped to zh here.
            if (language.StartsWith("Chinese", StringComparison.Ordinal))
            {
                return "zh";
            }
            // Matches the enum name against each neutral culture's English name, so French gives
            // fr. A name that matches none, such as Unknown, falls through to en.
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.NeutralCultures))
            {
                if (culture.EnglishName == language)
                {
                    return culture.TwoLetterISOLanguageName;
                }
            }
            return "en";
        }

        public static int GetSystemLanguage()
        {
            return (int)Application.systemLanguage;
        }

        public static string GetDeviceModel()
        {
            return SystemInfo.deviceModel;
        }

        public static string GetOperatingSystem()
        {
            return SystemInfo.operatingSystem;
        }

        public static int GetScreenWidth()
        {
            return Screen.width;
        }

        public static int GetScreenHeight()
        {
            return Screen.height;
        }

        public static int GetDisplaySystemWidth()
        {
            return Screen.currentResolution.width;
        }

        public static int GetDisplaySystemHeight()
        {
            return Screen.currentResolution.height;
        }

        public static int GetInternetReachability()
        {
            // Unity's NetworkReachability as an int: 0 is not reachable, 1 is carrier data and 2
            // is local area network.
            return (int)Application.internetReachability;
        }

        public static bool IsReachableViaLan()
        {
            return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
        }

        public static void SetLandscapeMode(bool landscape)
        {
            // Only LandscapeLeft and Portrait can be chosen, so PortraitUpsideDown and
            // LandscapeRight are never set here.
            Screen.orientation = landscape ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
        }

        public static int GetScreenOrientation()
        {
            return (int)Screen.orientation;
        }

        public static void SetPlayerPref(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
            // Saving right away keeps the value on disk even if the app is killed before Unity's
            // own save at quit.
            PlayerPrefs.Save();
        }

        public static string GetPlayerPref(string key)
        {
            return PlayerPrefs.GetString(key);
        }

        public static void DeletePlayerPref(string key)
        {
            PlayerPrefs.DeleteKey(key);
            PlayerPrefs.Save();
        }
    }
}
