// Job 14 (screen-signal notices): SignalNotificationsManager from the program's container, run as
// TrayManager runs it; the engine stand-in signals on SignalledNotificationStatePaths.ShowNotification,
// which the program's SignalNotificationStateObserver reads. The text depends on the device type
// (engine stand-in) and on whether first-run set-up has run (HasRunOOBFlow under the machine key).
// The manager records each notice shown in the settings file; the flags are put back.
namespace Tray.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Castle.Windsor;
    using Microsoft.Win32;
    using Tobii.EyeX.Interaction.Core.InterProcessUtils;
    using Tobii.EyeX.Interaction.Foundation.Device;
    using Tobii.EyeX.Interaction.Settings.Configuration;
    using Tobii.EyeX.Interaction.Tray.ExternalNotifications;
    using Tobii.EyeX.Interaction.Tray.TrayNotifications;
    using Tobii.EyeX.Interaction.UI.Common.Localization;
    using Tobii.Interaction.Model;
    using Xunit;

    /// <summary>
    /// Put in the RegistryValues collection so xUnit never runs these tests in parallel with other
    /// tests in that collection, since HasRunOOBFlow lives under the machine key.
    /// </summary>
    [Collection(RegistryValues.Collection)]
    public class SignalNotificationTests : IDisposable
    {
        /// <summary>
        /// Registry writes go through this object, and Dispose disposes it last, after the manager
        /// has halted and the container is gone.
        /// </summary>
        private readonly RegistryValues _registry = new RegistryValues();
        private readonly IWindsorContainer _container = TestProgram.CreateContainer();
        /// <summary>
        /// The NotificationSent handler fills this in the order the notices are raised, and the
        /// assertions compare the whole sequence, so an extra or repeated notice fails them.
        /// </summary>
        private readonly List<UserNotification> _sent = new List<UserNotification>();
        private readonly IContext _engine;
        /// <summary>
        /// These are the persisted shown-flags; they are cleared before Run and again after Halt,
        /// so neither test starts with a flag left true by the other.
        /// </summary>
        private readonly PersistentSettings _flags;
        private readonly ISignalNotificationsManager _manager;

        public SignalNotificationTests()
        {
            // HasRunOOBFlow is written before the manager is resolved and run, so unless a test
            // sets it, the bodies are the BeforeOOB variants.
            _registry.Set(Registry.LocalMachine, RegistryValues.EyeX, "HasRunOOBFlow", null);
            _engine = _container.Resolve<IContext>();
            _flags = _container.Resolve<IUserSettings>().PersistentSettings;
            // Both flags start false because the first test asserts that both become true.
            _flags.UnDimScreenToastShown = _flags.TurnOnScreenToastShown = false;
            _manager = _container.Resolve<ISignalNotificationsManager>();
            // The handler is subscribed before Run, so a notice raised as soon as the manager
            // starts is not lost.
            _manager.NotificationSent += (s, n) => _sent.Add(n);
            _manager.Run();
        }

        public void Dispose()
        {
            // The manager is halted first, so no signal is handled while the flags are reset and
            // the container is torn down.
            _manager.Halt();
            _flags.UnDimScreenToastShown = _flags.TurnOnScreenToastShown = false;
            _container.Dispose();
            _registry.Dispose();
        }

        [Fact]
        public void DimAndTurnOnSignals_EachItsNotice_ShownFlagsStored()
        {
            // The two signals write two different values to the same path, and the notices are
            // expected in that same order.
            Signal(SignalledNotificationType.DimScreenNotification);
            Signal(SignalledNotificationType.TurnOnScreenNotification);

            // The default heading and the BeforeOOB body are expected because this test never sets
            // the device type or HasRunOOBFlow.
            Assert.Equal(new[]
            {
                (NotificationIdentity.ExternalMessage, LanguageResources.DimScreenFeatureNotification_MessageHeading_Default, LanguageResources.DimScreenFeatureNotification_MessageBody_DefaultBeforeOOB),
                (NotificationIdentity.ExternalMessage, LanguageResources.TurnOnScreenFeatureNotification_MessageHeading_Default, LanguageResources.TurnOnScreenFeatureNotification_MessageBody_DefaultBeforeOOB),
            }, _sent.Select(n => (n.Id, n.Title, n.Message)));
            Assert.True(_flags.UnDimScreenToastShown && _flags.TurnOnScreenToastShown);
        }

        [Fact]
        public void Text_AfterSetupOrForALiteDevice()
        {
            // This is written after Run in the constructor, yet the Dim body is expected to be the
            // AfterOOB variant, so the flag is read when the signal is handled.
            _registry.Set(Registry.LocalMachine, RegistryValues.EyeX, "HasRunOOBFlow", "True");
            Signal(SignalledNotificationType.DimScreenNotification);
            // The device type changes between the two signals, so only the TurnOn notice gets the
            // Lite body, while the Dim notice keeps the default-device text.
            _engine.SetStateAsync("eyeTracking.info.deviceType", TrackingDeviceType.Lite).Wait();
            Signal(SignalledNotificationType.TurnOnScreenNotification);

            Assert.Equal(new[]
            {
                LanguageResources.DimScreenFeatureNotification_MessageBody_DefaultAfterOOB,
                LanguageResources.TurnOnScreenFeatureNotification_MessageBody_Lite,
            }, _sent.Select(n => n.Message));
        }

        /// <summary>
        /// The write is awaited with Wait, and callers assert right after it without polling, so
        /// the tests rely on the notice having been sent once the write completes.
        /// </summary>
        private void Signal(SignalledNotificationType type)
        {
            _engine.SetStateAsync(SignalledNotificationStatePaths.ShowNotification, type).Wait();
        }
    }
}
