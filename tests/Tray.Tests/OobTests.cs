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
    using Tobii.EyeX.Branding.Framework;
    using Tobii.EyeX.Interaction.Tray.Oob;
    using Xunit;

    public class OobTests : System.IDisposable
    {
        // The keys OobInfoStorage and EulaManager read; the installer creates the first.
        private const string EyeXKey = @"Software\Tobii\EyeX";
        private const string LicenseKey = @"SOFTWARE\Tobii\License";

        private readonly List<IWindsorContainer> _containers = new List<IWindsorContainer>();
        private readonly List<System.Action> _restore = new List<System.Action>();

        public OobTests()
        {
            SetValue(EyeXKey, "HasRunOOBFlow", null);
            SetValue(LicenseKey, "InstalledEulaVersion", "1.0");
            SetValue(LicenseKey, "AcknowledgedEulaVersion", "1.0");
        }

        public void Dispose()
        {
            _restore.Reverse();
            _restore.ForEach(r => r());
            _containers.ForEach(c => c.Dispose());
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
            SetValue(EyeXKey, "HasRunOOBFlow", setupRun ? "True" : null);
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
            ((BrandingManager)container.Resolve<IBrandingManager>()).BrandingCodeName = branding;
            var oob = container.Resolve<IOobManager>();
            oob.Run();
            _restore.Add(oob.Halt);
            return oob;
        }

        /// <summary>Sets (or, with null, deletes) a value under HKLM; Dispose puts back what was there.</summary>
        private void SetValue(string keyPath, string name, string value)
        {
            using (var existing = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                if (existing == null)
                {
                    var parts = keyPath.Split('\\');
                    var top = parts[0];
                    for (var i = 1; Exists(top); i++) top += @"\" + parts[i];
                    _restore.Add(() => Registry.LocalMachine.DeleteSubKeyTree(top, false));
                }
                else
                {
                    var old = existing.GetValue(name);
                    _restore.Add(() => Put(keyPath, name, old));
                }
            }
            Put(keyPath, name, value);
        }

        private static bool Exists(string keyPath)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(keyPath)) return key != null;
        }

        private static void Put(string keyPath, string name, object value)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                if (value == null) key.DeleteValue(name, false);
                else key.SetValue(name, value);
            }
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
