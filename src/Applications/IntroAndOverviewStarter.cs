/*
 * Starts the given TobiiApplication through TobiiApplicationUtils and passes a -logFile argument.
 * The argument points at a text file under the user's local application data, named after the
 * process and the current day.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation.Applications;

namespace Tobii.EyeX.Interaction.Tray.Applications
{
    public class IntroAndOverviewStarter : IApplicationStarter
    {
        public IntroAndOverviewStarter(TobiiApplication application)
        {
            TobiiApplication = application;
        }

        public Task<bool> Start(bool waitForExit)
        {
            var outputLogPath = GetApplicationOutputLogPath();
            var fileArgument = string.IsNullOrEmpty(outputLogPath) ? "" : "-logFile " + outputLogPath;
            return TobiiApplicationUtils.TryStartTobiiApplication(TobiiApplication, fileArgument, waitForExit, true);
        }

        public TobiiApplication TobiiApplication { get; private set; }

        private string GetApplicationOutputLogPath()
        {
            var processName = TobiiApplicationUtils.GetProcessNameForTobiiApplication(TobiiApplication);
            var dt = DateTime.Today;
            // Month and day are not zero padded and the date is local, so each new day yields a
            // new file name.
            var dateTimeText = $"{dt.Year}-{dt.Month}-{dt.Day}";
            var fileName = $"{processName}-{dateTimeText}.txt";
            var localAppData = "%LocalAppData%\\Tobii\\Tobii Interaction\\";
            var dataPath = localAppData + fileName;
            dataPath = Environment.ExpandEnvironmentVariables(dataPath);
            // The quotes keep the path, which contains a space, as a single command-line argument.
            return "\"" + dataPath + "\"";
        }
    }
}
