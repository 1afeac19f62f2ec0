/*
 * Locates installation paths for two applications from the Windows registry and the file system,
 * and returns an empty string when nothing is found. Both methods are static and keep no state;
 * each lookup opens its keys read-only and disposes them afterwards.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Management;

using Tobii.Common.Logging;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public static class InstallPathHelper
    {
        /// <summary>
        /// Directory of Game Hub SubKey
        /// </summary>
        private static string GameHubSubKey { get; } = @"SOFTWARE\Tobii\GameHub";
        private static string StreamGazeOverlaySubKey { get; } = @"SOFTWARE\Tobii\StreamingGazeOverlay";
        private static string StreamGazeOverlayName = "TobiiStreamingGazeOverlay";

        /// <summary>
        /// Checks user's HKCU and HKLM registry for Game Hub installation path
        /// </summary>
        /// <returns>String with Game Hub installation path</returns>
        public static string GetGameHubInstallPath()
        {
            // Lookup order: the current user's ExecutablePath value under GameHubSubKey wins;
            // failing that, the machine-wide InstallPath value under the same key; failing both,
            // the empty string. Null, empty and whitespace-only values all count as missing.
            string gameHubInstallPath = string.Empty;

            //check in CurrentUser
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(GameHubSubKey, RegistryKeyPermissionCheck.ReadSubTree))
            {
                // A missing key gives null through the null-conditional chain, and a missing value
                // gives the empty default; both fall through to the next source.
                var gameHubPath = key?.GetValue("ExecutablePath", string.Empty)?.ToString();

                if (!string.IsNullOrWhiteSpace(gameHubPath))
                {
                    gameHubInstallPath = gameHubPath;
                    return gameHubInstallPath;
                }
            }

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(GameHubSubKey, RegistryKeyPermissionCheck.ReadSubTree))
            {
                var gameHubPath = key?.GetValue("InstallPath", string.Empty)?.ToString();

                if (!string.IsNullOrWhiteSpace(gameHubPath))
                {
                    gameHubInstallPath = gameHubPath;
                    return gameHubInstallPath;
                }
            }

            return gameHubInstallPath;
        }

        public static string GetStreamingGazeOverlayPath()
        {
            // A new object acts as the receiver for the logging extension methods, because a
            // static class has no this.
            var logSource = new object();
            logSource.LogInfo("GAZE TRACE: trying to locate executable");

            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var streamingGazeTracerPath = Path.Combine(localAppData, StreamGazeOverlayName);
            var fullGazeTracerPath = Path.Combine(streamingGazeTracerPath, StreamGazeOverlayName + ".exe");
            // The first choice is StreamGazeOverlayName.exe inside a folder of the same name under
            // the user's local application data; both the folder and the file must exist.
            if(Directory.Exists(streamingGazeTracerPath) && File.Exists(fullGazeTracerPath))
            {
                logSource.LogInfo("GAZE TRACE: found here: " + fullGazeTracerPath);
                return fullGazeTracerPath;
            }
            
            logSource.LogInfo("GAZE TRACE: not found here: " + fullGazeTracerPath);

            // Try to fallback to the original installation
            logSource.LogInfo("GAZE TRACE: locating original gaze trace");
                        
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(StreamGazeOverlaySubKey, RegistryKeyPermissionCheck.ReadSubTree))
            {
                // Only the presence of the registry key is checked: the fixed path under Program
                // Files (x86) is returned without testing that the file exists. Without the key
                // the result is empty.
                if (key != null)
                {
                    var gazeTracerPath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), 
                        @"Tobii\Tobii Streaming Gaze Overlay\TobiiStreamingGazeOverlay.exe"
                        );
                    logSource.LogInfo("GAZE TRACE found here: " + gazeTracerPath);
                    return gazeTracerPath;
                }
            }
            return string.Empty;
        }
    }
}
