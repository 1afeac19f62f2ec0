// Stand-in for the interaction platform's application table (Tobii.EyeX.Interaction.Foundation.Applications):
// the suite's applications, their process names and where they are installed, and the configuration
// flow launcher (plain: each launch is logged; no configuration tool is shipped here). Plain: an application
// counts as installed when its executable lies beside the running program (the suite's install
// folder); it is then started for real. When it is not installed its path is null and nothing starts.
namespace Tobii.EyeX.Interaction.Foundation.Applications
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading.Tasks;
    using Tobii.Common.Logging;

    public enum TobiiApplication
    {
        Engine,
        EngineCore,
        EyeXInteraction,
        TobiiTray,
        RacingOverlay,
        Troubleshoot,
        GameHub,
        GameHubOverlay,
        GameHubCalibration,
        GameHubIntroVideo,
        GameHubProductOverview,
        Intro,
        ProductOverview,
        Settings
    }

    public static class TobiiApplicationUtils
    {
        /// <summary>
        /// The process name: the executable's file name without extension. The tray is this program
        /// (Tobii.EyeX.Tray), the interaction is Tobii.EyeX.Interaction; every other application is named
        /// Tobii.EyeX.&lt;application&gt;.
        /// </summary>
        public static string GetProcessNameForTobiiApplication(TobiiApplication application)
        {
            switch (application)
            {
                case TobiiApplication.TobiiTray:
                    return "Tobii.EyeX.Tray";
                case TobiiApplication.EyeXInteraction:
                    return "Tobii.EyeX.Interaction";
                default:
                    return "Tobii.EyeX." + application;
            }
        }

        /// <summary>
        /// The full path of the application's executable, or null when it is not installed.
        /// </summary>
        public static string GetExecutionFilePathForTobiiApplication(TobiiApplication application)
        {
            var installFolder = AppDomain.CurrentDomain.BaseDirectory;
            if (string.IsNullOrEmpty(installFolder))
            {
                return null;
            }

            var path = Path.Combine(installFolder, GetProcessNameForTobiiApplication(application) + ".exe");
            return File.Exists(path) ? path : null;
        }

        /// <summary>
        /// Starts the application with the arguments. The result is false when it is not installed
        /// or could not be started; with waitForExit, true only when it ran and exited with code 0.
        /// </summary>
        public static Task<bool> TryStartTobiiApplication(TobiiApplication application, string arguments, bool waitForExit, bool useShellExecute)
        {
            return Task.Run(() =>
            {
                var path = GetExecutionFilePathForTobiiApplication(application);
                if (path == null)
                {
                    Trace.WriteLine("Application " + application + " is not installed; not started");
                    return false;
                }

                try
                {
                    var startInfo = new ProcessStartInfo(path, arguments ?? string.Empty)
                    {
                        UseShellExecute = useShellExecute,
                        WorkingDirectory = Path.GetDirectoryName(path)
                    };

                    using (var process = Process.Start(startInfo))
                    {
                        if (process == null)
                        {
                            return false;
                        }

                        if (!waitForExit)
                        {
                            return true;
                        }

                        process.WaitForExit();
                        return process.ExitCode == 0;
                    }
                }
                catch (Exception exception)
                {
                    Trace.WriteLine("Failed to start " + application + ": " + exception.Message);
                    return false;
                }
            });
        }
    }

    public enum ConfigurationTool
    {
        EyeTrackingConfigurationFlow,
        FirstTimeSetup,
        TrackerSetup,
        LaunchDisplayArrangement,
        ProfileCreator,
        Calibration,
        ImproveCalibrationFlow,
        GuestCalibrationFlow,
        TestEyeTracking
    }

    public interface IConfigurationFlowLauncher
    {
        Task LaunchConfigurationFlow(ConfigurationTool configurationTool);
    }

    public class ConfigurationFlowLauncher : IConfigurationFlowLauncher
    {
        public Task LaunchConfigurationFlow(ConfigurationTool configurationTool)
        {
            this.LogInfo("Configuration flow launched: " + configurationTool);
            return Task.FromResult(true);
        }
    }
}
