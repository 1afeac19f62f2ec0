// Stand-in for the suite's integration test framework (Tobii.EyeX.Integration.Framework and
// .TestModule): the test module contract, the ids of the items the tray's test modules serve, the
// failure a module reports, and the command messenger that hands test commands to the modules.
// Small: the messenger takes an outside test runner's commands over TCP on 127.0.0.1, at the port
// of the setting Tray.IntegrationTestPort, one a line: "<moduleId> click <item>" answers "ok",
// "<moduleId> state <item>" answers the state, and a failure answers its Result name.
namespace Tobii.EyeX.Integration.Framework
{
    using System;

    public enum Result
    {
        ItemIdNotExisting,
        ItemNotFound,
        NotPossibleInCurrentState,
        TestFailed
    }

    public class IntegrationException : Exception
    {
        public IntegrationException(Result result)
            : base("Integration test command failed: " + result)
        {
            Result = result;
        }

        public Result Result { get; private set; }
    }

    public interface ITestModule : IDisposable
    {
        string TestModuleId { get; }

        void ClickItem(string item);

        string GetTestModuleState(string item);
    }

    /// <summary>
    /// Item, state and module ids. Each id's value is its own name.
    /// </summary>
    public static class IntegrationIds
    {
        public const string TestModuleId_TrayPanel = "TestModuleId_TrayPanel";
        public const string TestModuleId_TrayIcon = "TestModuleId_TrayIcon";
        public const string TestModuleId_TrayMenu = "TestModuleId_TrayMenu";
        public const string TestModuleId_TrayApplication = "TestModuleId_TrayApplication";
        public const string TestModuleId_SoftwareUpdate = "TestModuleId_SoftwareUpdate";

        public const string ButtonState_Enabled = "ButtonState_Enabled";
        public const string ButtonState_Disabled = "ButtonState_Disabled";
        public const string ButtonState_NotAvailable = "ButtonState_NotAvailable";

        public const string TrayIcon_Icon = "TrayIcon_Icon";
        public const string TrayIcon_ToolTip = "TrayIcon_ToolTip";

        public const string TrayApplication_Engine = "TrayApplication_Engine";
        public const string TrayApplication_Interaction = "TrayApplication_Interaction";

        public const string SoftwareUpdate_InstallButton = "SoftwareUpdate_InstallButton";
        public const string SoftwareUpdate_CloseButton = "SoftwareUpdate_CloseButton";

        public const string TrayPanel_SettingsButton = "TrayPanel_SettingsButton";
        public const string TrayPanel_SetupDisplayButton = "TrayPanel_SetupDisplayButton";
        public const string TrayPanel_GazeTraceButton = "TrayPanel_GazeTraceButton";
        public const string TrayPanel_CreateNewProfileButton = "TrayPanel_CreateNewProfileButton";
        public const string TrayPanel_GuestCalibrationButton = "TrayPanel_GuestCalibrationButton";
        public const string TrayPanel_EnableDisableEyeTrackingButton = "TrayPanel_EnableDisableEyeTrackingButton";
        public const string TrayPanel_GamesAndExperienceButton = "TrayPanel_GamesAndExperienceButton";
        public const string TrayPanel_MessageBoardButton = "TrayPanel_MessageBoardButton";
        public const string TrayPanel_StartIntroButton = "TrayPanel_StartIntroButton";
        public const string TrayPanel_StartOverviewButton = "TrayPanel_StartOverviewButton";
        public const string TrayPanel_GameHubDownloadButton = "TrayPanel_GameHubDownloadButton";
        public const string TrayPanel_GameAppsTobiiGamingButton = "TrayPanel_GameAppsTobiiGamingButton";
        public const string TrayPanel_OverwolfButton = "TrayPanel_OverwolfButton";
        public const string TrayPanel_DynavoxGazePointButton = "TrayPanel_DynavoxGazePointButton";
        public const string TrayPanel_Message = "TrayPanel_Message";
        public const string TrayPanel_OpenProfilesViewButton = "TrayPanel_OpenProfilesViewButton";
    }
}

namespace Tobii.EyeX.Integration.Framework.TestModule
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;
    using Tobii.EyeX.Interaction.Settings.Configuration;

    public interface ICommandMessenger
    {
        void Start(IEnumerable<ITestModule> testModules);

        void Stop();
    }

    /// <summary>
    /// Keeps the started test modules by id and answers commands for them on 127.0.0.1 until
    /// stopped; each connection is served line by line, one command at a time.
    /// </summary>
    public class CommandMessenger : ICommandMessenger, IDisposable
    {
        private readonly object _lock = new object();
        private readonly IUserSettings _userSettings;
        private Dictionary<string, ITestModule> _testModules = new Dictionary<string, ITestModule>();
        private TcpListener _listener;

        public CommandMessenger(IUserSettings userSettings)
        {
            _userSettings = userSettings;
        }

        public void Start(IEnumerable<ITestModule> testModules)
        {
            lock (_lock)
            {
                _testModules = (testModules ?? Enumerable.Empty<ITestModule>()).ToDictionary(m => m.TestModuleId);
                _listener = new TcpListener(IPAddress.Loopback, _userSettings.Tray.IntegrationTestPort);
                _listener.Start();
                Task.Run(() => Listen(_listener));
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                _listener?.Stop();
                _listener = null;
                _testModules = new Dictionary<string, ITestModule>();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private async Task Listen(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var reader = new StreamReader(client.GetStream()))
            using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true })
            {
                string command;
                while ((command = reader.ReadLine()) != null)
                {
                    writer.WriteLine(Answer(command.Trim().Split(new[] { ' ' }, 3)));
                }
            }
        }

        private string Answer(string[] command)
        {
            ITestModule module;
            lock (_lock)
            {
                _testModules.TryGetValue(command[0], out module);
            }
            try
            {
                if (module != null && command.Length == 3 && command[1] == "click")
                {
                    module.ClickItem(command[2]);
                    return "ok";
                }
                if (module != null && command.Length == 3 && command[1] == "state")
                {
                    return module.GetTestModuleState(command[2]);
                }
                throw new IntegrationException(Result.ItemIdNotExisting);
            }
            catch (IntegrationException e)
            {
                return e.Result.ToString();
            }
        }
    }
}
