/*
 * Passes game messages to Unity's console as info or error entries, and can pause the editor
 * through Debug.Break.
 */
using UnityEngine;

namespace Extension
{
    /// <summary>
    /// Game log output.
    /// </summary>
    public static class Logger
    {
        public static void LogDebug(string message)
        {
            Debug.Log(message);
        }

        public static void LogError(string message)
        {
            Debug.LogError(message);
        }

        public static void DebugBreak()
        {
            Debug.Break();
        }
    }
}
