// Job 2 (second copy forwards): a second copy started with a protocol URL stores it and signals the
// toast event (as App.CheckArguments does); the running tray's notification manager reads the stored
// arguments, hands them to its presenter and clears them. Protocol activations come from toasts, so
// the presenter is the toast presenter the program picks on Windows 10 (its factory reads the OS
// itself, so its answer is set here). The arguments name the black-bars notice, whose provider opens
// the black-bars dialog (WPF: the window manager is a recorder).
namespace Tray.Tests
{
    using System;
    using System.Reflection;
    using System.Threading;
    using Caliburn.Micro;
    using Castle.MicroKernel.Registration;
    using Castle.Windsor;
    using Microsoft.Win32;
    using Tobii.EyeX.Interaction.Tray.TrayNotifications;
    using Tobii.EyeX.Interaction.Tray.Utils;
    using Tobii.EyeX.Interaction.Tray.ViewModels;
    using Xunit;

    [Collection(RegistryValues.Collection)]
    public class SecondCopyTests : IDisposable
    {
        private readonly RegistryValues _registry = new RegistryValues();
        private readonly ShownWindows _windows = new ShownWindows();
        private readonly IWindsorContainer _container = TestProgram.CreateContainer();
        private readonly ITrayNotificationManager _manager;

        public SecondCopyTests()
        {
            // The suite's machine key, where the second copy stores the arguments.
            _registry.Set(Registry.LocalMachine, RegistryValues.EyeX, "LastToastArgs", "");
            _container.Register(Component.For<IWindowManager>().Instance(_windows).IsDefault());
            var factory = _container.Resolve<INotificationPresenterFactory>();
            typeof(NotificationPresenterFactory).GetField("_isWindows10OrHigher", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(factory, true);
            _manager = _container.Resolve<ITrayNotificationManager>();
        }

        public void Dispose()
        {
            _manager.Halt();
            _container.Dispose();
            _registry.Dispose();
        }

        [Fact]
        public void StoredToastArguments_ReadHandledAndCleared()
        {
            _manager.Run();
            var url = Activation();

            // Earlier runs of the manager in this process wait on the same event and may take the
            // arguments first (their loops never end); the second copy is then started again.
            var deadline = DateTime.Now.AddSeconds(10);
            while (_windows.Shown.Count == 0 && DateTime.Now < deadline)
            {
                if (string.IsNullOrEmpty(ToastNotificationsStorage.LastActivatedNotificationArgs))
                {
                    ToastNotificationsStorage.SetLastActivatedNotificationArgs(url);
                }
                PassToastArgumentsEventHandler.NotifyToReadStoredToastActivation();
                Thread.Sleep(100);
            }

            Assert.IsType<BlackBarsViewModel>(_windows.Next());
            Assert.True(SpinWait.SpinUntil(() => ToastNotificationsStorage.LastActivatedNotificationArgs == "", 5000));
        }

        [Fact]
        public void RepeatedOrUnreadableActivation_NotHandledAgain()
        {
            var url = Activation();
            _manager.HandleStartupActivations(url);
            // Windows reports an action on a toast more than once.
            _manager.HandleStartupActivations(url);
            _manager.HandleStartupActivations("tobii-tray:DuplicatedDisplay");

            Assert.IsType<BlackBarsViewModel>(_windows.Next());
            Assert.Null(_windows.Next(500));
        }

        /// <summary>A toast's arguments (identity, toast id, ticket, arguments) as a protocol URL.</summary>
        private static string Activation()
        {
            return "tobii-tray:" + NotificationIdentity.DuplicatedDisplay + "," + Guid.NewGuid() + ",,";
        }
    }
}
