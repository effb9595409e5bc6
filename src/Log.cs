/*
 * Passes each log call straight to the one BepInEx ManualLogSource that Init stores, so Init has
 * to run before any other method here is called.
 */
using BepInEx.Logging;

namespace SurvivorFolders
{

    /// <summary>
    /// Concise multi-purpose logging class.
    /// </summary>
    static class Log
    {

        /// <summary>
        /// Stays null until Init runs, and each logging method below uses it without checking.
        /// </summary>
        private static ManualLogSource _logSource;

        internal static void Init(ManualLogSource logSource)
        {

            _logSource = logSource;

        }

        internal static void Debug(object data) {

            _logSource.LogDebug(data);

        }

        internal static void Error(object data) {

            _logSource.LogError(data);

        }

        internal static void Fatal(object data) {

            _logSource.LogFatal(data);

        }

        internal static void Info(object data) {

            _logSource.LogInfo(data);

        }

        internal static void Message(object data) {

            _logSource.LogMessage(data);

        }

        internal static void Warning(object data) {

            _logSource.LogWarning(data);

        }
    
    }

}
