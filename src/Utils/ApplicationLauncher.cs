/*
 * Starts or wakes the helper programs the tray depends on: a settings UI started from the
 * application base directory, an intro program whose path is read from the local machine registry,
 * the engine, which is woken through a global named event and confirmed by the context's
 * connection state, and the interaction process, which is confirmed by polling for a process by
 * name. The Try methods catch their exceptions, log them and report failure as false. Work that
 * can block runs inside Task.Run so callers can await it. Only the settings launch returns at
 * once, and its exit code arrives later through ProcessExit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Tobii.Common.Logging;
using Tobii.EyeX.Client;
using Tobii.EyeX.Common;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Model;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public class ApplicationLauncher : IApplicationLauncher
    {
        private readonly IContext _context;
        private const string SettingsExeName = "Tobii.EyeX.Interaction.Settings.UI.exe";
        /// <summary>
        /// Starts with an empty handler so HandleProcessExit can raise it without a null check. It
        /// carries the exit code of a process started by RunProcessAsync, and it is raised on
        /// whatever thread Process uses for its Exited event.
        /// </summary>
        public event EventHandler<int> ProcessExit = (a, b) => { };

        public ApplicationLauncher(IContext context)
        {
            _context = context;
        }

        /// <summary>
        /// True only means that Start did not throw, not that the settings program ran
        /// successfully.
        /// </summary>
        public bool TryLaunchEyeXSettings()
        {
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            return RunProcessAsync(baseDirectory, SettingsExeName);
        }

        /// <summary>
        /// With waitForExit the task completes only after the intro program closes; without it,
        /// right after the start. The result is true even when the registry gives no intro path,
        /// because the run helpers then just skip the launch. False means an exception was thrown
        /// and logged.
        /// </summary>
        public Task<bool> TryLaunchEyeXTutorial(bool waitForExit = false)
        {
            return Task.Run(() =>
            {
                try
                {
                    // Runs before every launch attempt, and a throw from it ends the attempt with
                    // false.
                    HandleNvidiaOptimus();
                    this.LogInfo("Launch EyeX Intro");

                    if (waitForExit)
                    {
                        RunGettingStartedWithWaitForExit();
                    }
                    else
                    {
                        RunGettingStarted();
                    }

                    return true;
                }
                catch (Exception e)
                {
                    this.LogError("Failed to run getting started", e);
                    return false;
                }
            });
        }

        private void HandleNvidiaOptimus()
        {
            const string opimusProfileTobiiIntro = "TobiiIntro";
            // If a profile under this name is already reported, nothing changes; otherwise it is
            // set with the intro executable name.
            if (SOP.SOP_CheckProfile(opimusProfileTobiiIntro))
            {
                return;
            }
            SOP.SOP_SetProfile(opimusProfileTobiiIntro, "EyeXInteractiveIntro.exe");
        }

        public Task<bool> TryStartEyeXEngine()
        {
            return Task.Run(() =>
            {
                // Created unsignaled; the connection handler sets it once the context reports
                // Connected.
                var eventHandle = new AutoResetEvent(false);

                EventHandler<ConnectionStateChangedEventArgs> connectionStateChangedAction =
                    (sender, args) =>
                    {
                        this.LogInfo("Engine connection state changed " + args.State);
                        if (args.State == ConnectionState.Connected)
                        {
                            this.LogInfo("Engine connected");
                            eventHandle.Set();
                        }
                    };

                try
                {
                    // Subscribing before reading ConnectionState means a connection that completes
                    // between the check and the wait still signals the event, instead of being
                    // missed until the timeout.
                    _context.ConnectionStateChanged += connectionStateChangedAction;

                    if (_context.ConnectionState == ConnectionState.Connected)
                    {
                        this.LogInfo("Already connected, returning");
                        return true;
                    }

                    // A false wake result short-circuits, so the 10000 ms wait happens only when
                    // the named event existed and was set. The task therefore finishes within
                    // about 10 seconds plus the wake call.
                    if (WakeEyeXEngine() && eventHandle.WaitOne(10000))
                    {
                        return true;
                    }
                    this.LogWarning("Failed to start EyeX Engine, maybe Tobii Service is not running.");
                    return false;
                }
                catch (Exception e)
                {
                    this.LogError("Failed to start EyeX Engine", e);
                    return false;
                }
                finally
                {
                    // Runs on every path, including the early already-connected return, so the
                    // handler is detached before the wait handle is disposed.
                    _context.ConnectionStateChanged -= connectionStateChangedAction;
                    eventHandle.Dispose();
                }
            });
        }

        public Task<bool> TryStartEyeXInteraction()
        {
            return Task.Run(() =>
            {
                try
                {
                    var eventHandle = new AutoResetEvent(false);
                    using (var cancellationTokenSource = new CancellationTokenSource())
                    {
                        var ct = cancellationTokenSource.Token;

                        // Nothing is woken when any process with the interaction name already
                        // exists.
                        if (IsEyeXInteractionRunning()) // already running
                        {
                            return true;
                        }

                        WakeEyeXInteraction();
                        // Gives the woken process one second before polling starts. A failed start
                        // therefore takes about 1 s plus the 5000 ms wait, roughly 6 s in all.
                        Thread.Sleep(1000);

                        // We can't trust the process start result (false alarms), so we use a process observer instead
                        Task.Run(() =>
                        {
                            // Checks by process name every 100 ms until a match appears or the
                            // token is cancelled; either way it then sets the event.
                            while (!IsEyeXInteractionRunning() && !ct.IsCancellationRequested)
                            {
                                Thread.Sleep(100);
                            }
                            eventHandle.Set();
                        }, ct);

                        if (eventHandle.WaitOne(5000))
                        {
                            return true;
                        }

                        // Cancelling ends the polling loop after its current 100 ms sleep, so it
                        // does not keep checking after this method has given up.
                        cancellationTokenSource.Cancel();
                        this.LogWarning("Failed to start EyeX Interaction, maybe Tobii Service is not running.");
                        return false;
                    }
                }
                catch (Exception e)
                {
                    this.LogError("Failed to start EyeX Interaction", e);
                    return false;
                }
            });
        }

        /// <summary>
        /// Returns at once despite its name: it only reports whether Start threw.
        /// EnableRaisingEvents is needed for Exited to fire. After a successful start the exit
        /// handler disposes the Process object; after a failed start it is disposed here.
        /// </summary>
        private bool RunProcessAsync(string baseDirectory, string executableName, string args = "")
        {
            var exePath = Path.Combine(baseDirectory, executableName);
            var process = new Process { StartInfo = { FileName = exePath, Arguments = args }, EnableRaisingEvents = true };
            process.Exited += (sender, eventArgs) => HandleProcessExit(process);
            try
            {
                process.Start();
            }
            catch (Exception e)
            {
                this.LogError($"Failed to launch application {exePath} {args} exception = {e}");
                process.Dispose();
                return false;
            }
            return true;
        }

        private void HandleProcessExit(Process process)
        {
            // Exit codes 0 and 5 are not logged as failures. Every exit code, including these, is
            // still passed to ProcessExit subscribers before the Process object is disposed.
            if (process.ExitCode != 0 && process.ExitCode != 5)
            {
                this.LogInfo("Failed running application with error code " + process.ExitCode);
            }
            ProcessExit(this, process.ExitCode);
            process.Dispose();
        }

        private static void RunGettingStarted()
        {
            var outputLogFilePath = GetGettingStartedOutputLogPath();
            var gettingStartedExecutablePath = GetGettingStartedFilePath();

            // When the registry read yields null, nothing is started and no error is raised.
            if (gettingStartedExecutablePath != null)
            {
                // The using disposes only this Process object when the method returns; the started
                // program keeps running on its own.
                using var gettingStartedProcess = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = gettingStartedExecutablePath,
                        WorkingDirectory = Path.GetDirectoryName(gettingStartedExecutablePath),
                        Arguments = "-logFile " + outputLogFilePath
                    },
                    EnableRaisingEvents = true
                };
                gettingStartedProcess.Start();
            }
        }

        private static void RunGettingStartedWithWaitForExit()
        {
            var outputLogFilePath = GetGettingStartedOutputLogPath();
            var gettingStartedExecutablePath = GetGettingStartedFilePath();

            if (gettingStartedExecutablePath != null)
            {
                using var gettingStartedProcess = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = gettingStartedExecutablePath,
                        WorkingDirectory = Path.GetDirectoryName(gettingStartedExecutablePath),
                        Arguments = "-logFile " + outputLogFilePath
                    },
                    EnableRaisingEvents = true
                };
                gettingStartedProcess.Start();
                // Blocks the task's thread until the program exits, so the caller's task stays
                // pending for as long as the program is open.
                gettingStartedProcess.WaitForExit();
            }
        }

        /// <summary>
        /// The path may be null; both run helpers check for that before starting anything.
        /// </summary>
        private static string GetGettingStartedFilePath()
        {
            var registryHelper = new RegistryHelper(RegistryHive.LocalMachine, @"SOFTWARE\Tobii\EyeXIntro");
            return registryHelper.ReadKey("ExePath");
        }

        private static string GetGettingStartedOutputLogPath()
        {
            var dateTime = DateTime.Today;
            // Month and day are not zero-padded, so single-digit values give one digit each. A new
            // file name is used each calendar day.
            var logFileDate = dateTime.Year + "-" + dateTime.Month + "-" + dateTime.Day;
            var logFileName = "IntroLog-" + logFileDate + ".txt";
            var outputLogFilePath = @"%LocalAppData%\Tobii\Tobii Interaction\" + logFileName;
            outputLogFilePath = Environment.ExpandEnvironmentVariables(outputLogFilePath);
            // The quotes keep the expanded path a single argument even though the folder name
            // contains a space.
            outputLogFilePath = "\"" + outputLogFilePath + "\"";
            return outputLogFilePath;
        }

        private static bool WakeEyeXEngine()
        {
            EventWaitHandle engineStartupEvent;
            // Opens the existing global event with only Modify rights, which are enough for Set.
            // When no such event exists it returns false without waiting, and TryStartEyeXEngine
            // then reports failure.
            if (!EventWaitHandle.TryOpenExisting("Global\\WakeupEngine", EventWaitHandleRights.Modify, out engineStartupEvent))
            {
                return false;
            }

            using (engineStartupEvent)
            {
                engineStartupEvent.Set();
            }
            return true;
        }

        private void WakeEyeXInteraction()
        {
            try
            {
                // Exceptions from the wake call are only logged; success is judged afterwards by
                // polling for the process.
                EyeXInteractionConstants.TryWakeEyeXInteraction();
            }
            catch (Exception e)
            {
                this.LogError("Failed to start EyeX Interaction process", e);
            }
        }

		private bool IsEyeXInteractionRunning()
		{
		    // Matches any process with this exact name, whoever started it.
		    return Process.GetProcessesByName("Tobii.EyeX.Interaction").FirstOrDefault() != null;
		}
    }
}
