// Jobs 5, 6 and 7 (panel, panel actions, profiles sub-panel): the program's container, the engine
// stand-in and the keyboard hook stand-in; the windows themselves need WPF.
namespace Tray.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using Castle.Windsor;
    using Tobii.Common.Input;
    using Tobii.Common.Input.EventArguments;
    using Tobii.Common.Input.Keyboard;
    using Tobii.Common.Mathematics;
    using Tobii.EyeX.Interaction.Core.EngineStates;
    using Tobii.EyeX.Interaction.Foundation.States;
    using Tobii.EyeX.Interaction.Tray.TrayFeatures;
    using Tobii.EyeX.Interaction.Tray.TrayPanel;
    using Tobii.EyeX.Interaction.Tray.ViewModels;
    using Tobii.Interaction.Model;
    using Xunit;

    /// <summary>
    /// Each test gets its own container in normal, non-simulator mode, disposed after the test.
    /// </summary>
    public class PanelTests : IDisposable
    {
        private readonly IWindsorContainer _container = TestProgram.CreateContainer();

        public void Dispose()
        {
            _container.Dispose();
        }

        [Fact]
        public void CloseManager_EscapeClosesTheTopView_AltF4ThePanel_NothingOnceStopped()
        {
            var panel = new ClosablePanel();
            var closeManager = _container.Resolve<TrayPanelCloseManager>();
            closeManager.ClosableViewModel = panel;
            var keyboard = _container.Resolve<IKeyboard>();

            // Keys sent before Start would have no handler to reach.
            closeManager.Start();
            KeyDown(keyboard, new KeyboardEventData { Key = VirtualKey.Escape });
            // SpinUntil waits up to 2000 ms because the close manager may react after KeyDown
            // returns; Hidden records the calls in order.
            Assert.True(SpinWait.SpinUntil(() => panel.Hidden == "top ", 2000));
            KeyDown(keyboard, new KeyboardEventData { Key = VirtualKey.F4 });
            KeyDown(keyboard, new KeyboardEventData { Key = VirtualKey.F4, IsAltKeyDown = true });
            // Exactly "top window " also proves that F4 without Alt hid nothing.
            Assert.True(SpinWait.SpinUntil(() => panel.Hidden == "top window ", 2000));
            closeManager.Stop();
            KeyDown(keyboard, new KeyboardEventData { Key = VirtualKey.Escape });
            // An absence cannot be waited for, so a short sleep gives a late reaction time to show
            // up before the final check.
            Thread.Sleep(200);

            Assert.Equal("top window ", panel.Hidden);
        }

        [Fact]
        public void EyeTrackingToggle_TurnsTheEnginesEyeTrackingOffAndOn()
        {
            var engine = _container.Resolve<IContext>();
            // The engine starts with eye tracking on, and the feature manager runs before the
            // panel so the toggle is offered.
            engine.SetStateAsync("eyeTracking.enabled", true).Wait();
            _container.Resolve<ITrayFeatureAvailabilityManager>().Run();
            var panel = _container.Resolve<TrayPanelViewModel>();
            panel.Run();

            panel.EnableDisableEyeTracking();
            Assert.True(SpinWait.SpinUntil(() => !panel.EyeTrackingEnabled && !panel.Busy, 5000));
            // The observer is registered as a singleton, so this is the same instance the panel's
            // services read.
            Assert.False(_container.Resolve<IEyeTrackingEnabledStateObserver>().CurrentValue.Value);

            panel.EnableDisableEyeTracking();
            Assert.True(SpinWait.SpinUntil(() => panel.EyeTrackingEnabled && !panel.Busy, 5000));
            Assert.True(_container.Resolve<IEyeTrackingEnabledStateObserver>().CurrentValue.Value);
            panel.Halt();
        }

        [Fact]
        public void Profiles_ListedAtRun_SwitchSetsTheCurrentOne_UndoneDeleteKeepsIt()
        {
            var engine = _container.Resolve<IContext>();
            // The profile list and the current profile are set on the engine before Run, so the
            // sub-panel lists them when it starts.
            engine.SetStateAsync("eyeTracking.profiles", new List<string> { "Anna", "Ben" }).Wait();
            engine.SetStateAsync("eyeTracking.profiles.current", "Anna").Wait();
            _container.Resolve<ITrayFeatureAvailabilityManager>().Run();
            var profiles = _container.Resolve<ProfilesViewModel>();
            profiles.Run();
            Assert.True(SpinWait.SpinUntil(() => profiles.CalibrationProfiles.Any(p => p.FullName == "Ben"), 2000));

            profiles.ClickProfileItem(profiles.CalibrationProfiles.Single(p => p.FullName == "Ben"));
            Assert.True(SpinWait.SpinUntil(() => profiles.CalibrationProfiles.Any(p => p.FullName == "Ben" && p.IsSelected), 5000));
            Assert.Equal("Ben", _container.Resolve<IProfileNameStateObserver>().CurrentValue.Value);

            // The item is taken before the delete, so both asserts check the same object and show
            // that the undo keeps it rather than listing a new one.
            var anna = profiles.CalibrationProfiles.Single(p => p.FullName == "Anna");
            profiles.DeleteProfile("Anna");
            Assert.True(anna.IsDeleted);
            profiles.UndoDeleteProfile("Anna");
            Assert.False(anna.IsDeleted);
            profiles.Halt();
        }

        /// <summary>The hook stand-in raises nothing of its own: a key as the OS hook would report it.</summary>
        private static void KeyDown(IKeyboard keyboard, KeyboardEventData key)
        {
            // A field-like event keeps its handlers in a private field of the same name; if
            // Keyboard declared KeyDown another way, GetField would give null and GetValue would
            // throw. The delegate is null while nobody has subscribed, and ?. then sends nothing.
            var handlers = (EventHandler<KeyEventArgs>)keyboard.GetType().GetField("KeyDown", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(keyboard);
            handlers?.Invoke(keyboard, new KeyEventArgs(key));
        }

        /// <summary>
        /// Records each hide call in Hidden with a trailing space, in call order; IsHit is always
        /// false, so no point counts as inside the panel.
        /// </summary>
        private class ClosablePanel : IClosableViewModel
        {
            public string Hidden = "";

            public Task HideWindow()
            {
                Hidden += "window ";
                return Task.FromResult(true);
            }

            public void HideTopMostView()
            {
                Hidden += "top ";
            }

            public bool IsHit(Vector2 point)
            {
                return false;
            }
        }
    }
}
