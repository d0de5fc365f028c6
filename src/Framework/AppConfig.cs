using UnityEngine;

namespace Framework
{
    /// <summary>
    /// App settings.
    /// </summary>
    public static class AppConfig
    {
        /// <summary>
        /// Base name of the resource package and its manifest.
        /// </summary>
        public const string AssetManifestFile = "assets";

        /// <summary>
        /// Name of the hot-fix file list.
        /// </summary>
        public const string Version = "files";

        /// <summary>
        /// Running from asset bundles; translations apply only then.
        /// </summary>
        public static bool LuaBundleMode = true;

        public static string HttpUrl = "http://api.example/api.php";
        public static string ReportUrl = "http://api.example/report.php";

        public static bool DebugModel
        {
            get
            {
                return Debug.isDebugBuild;
            }
        }
    }
}
