// Job 16 (first-run wizard), the part before the window: OobManager from the program's container
// decides at Run, from the first-run flag and the accepted licence in the registry and the OEM's
// skip, whether opening the tray shows the wizard; TrayManager opens the panel only when
// TryStartOobFlow returns false. The wizard is a WPF screen, so a recording stand-in takes its place.
namespace Tray.Tests
{
    using System.Collections.Generic;
    using Castle.MicroKernel.Registration;
    using Castle.Windsor;
    using Microsoft.Win32;
    using Tobii.EyeX.Interaction.Tray.Oob;
    using Xunit;

    [Collection(RegistryValues.Collection)]
    public class OobTests : System.IDisposable
    {
        // The key EulaManager reads; OobInfoStorage reads RegistryValues.EyeX.
        private const string LicenseKey = @"SOFTWARE\Tobii\License";

        private readonly List<IWindsorContainer> _containers = new List<IWindsorContainer>();
        private readonly List<IOobManager> _started = new List<IOobManager>();
        private readonly RegistryValues _registry = new RegistryValues();

        public OobTests()
        {
            SetValue(RegistryValues.EyeX, "HasRunOOBFlow", null);
            SetValue(LicenseKey, "InstalledEulaVersion", "1.0");
            SetValue(LicenseKey, "AcknowledgedEulaVersion", "1.0");
        }

        public void Dispose()
        {
            _started.ForEach(oob => oob.Halt());
            _containers.ForEach(c => c.Dispose());
            _registry.Dispose();
        }

        [Fact]
        public void SetupNotRun_OpeningShowsTheWizard()
        {
            var wizard = new RecordingWizard();
            var oob = Start(wizard);
            var visible = new List<bool>();
            oob.OobVisibleChanged += (s, v) => visible.Add(v);

            Assert.True(oob.TryStartOobFlow());
            Assert.Equal(1, wizard.Shown);
            Assert.NotNull(wizard.RunNextPartOfOobFlowAction);
            // TrayManager blocks notifications while the wizard is visible.
            Assert.Equal(new[] { true }, visible);
        }

        [Theory]
        [InlineData(true, "1.0", "", false)]                // set-up ran ("True", as SetHasRunOob stores it)
        [InlineData(false, "1.0", "Tobii.Peltemex", false)] // the OEM skips the flow
        [InlineData(true, "0.9", "", true)]                 // set-up ran, a newer licence is not accepted
        public void FirstRunDecision(bool setupRun, string acceptedEula, string branding, bool takesOver)
        {
            SetValue(RegistryValues.EyeX, "HasRunOOBFlow", setupRun ? "True" : null);
            SetValue(LicenseKey, "AcknowledgedEulaVersion", acceptedEula);
            var wizard = new RecordingWizard();

            Assert.Equal(takesOver, Start(wizard, branding).TryStartOobFlow());
            Assert.Equal(takesOver ? 1 : 0, wizard.Shown);
        }

        private IOobManager Start(IOobFirstStepViewModel wizard, string branding = "")
        {
            var container = TestProgram.CreateContainer();
            _containers.Add(container);
            container.Register(Component.For<IOobFirstStepViewModel>().Instance(wizard).IsDefault());
            SetValue(RegistryValues.Branding, "CodeName", branding);
            var oob = container.Resolve<IOobManager>();
            oob.Run();
            _started.Add(oob);
            return oob;
        }

        private void SetValue(string keyPath, string name, string value)
        {
            _registry.Set(Registry.LocalMachine, keyPath, name, value);
        }

        private sealed class RecordingWizard : IOobFirstStepViewModel
        {
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            public int Shown { get; private set; }
            public bool Visible { get; private set; }
            public RunNextPartOfOobFlowAction RunNextPartOfOobFlowAction { get; set; }

            public void ShowOrBringToFront()
            {
                Shown++;
                Visible = true;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Visible)));
            }
        }
    }
}
