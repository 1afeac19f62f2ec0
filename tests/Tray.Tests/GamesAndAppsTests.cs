// Job 8 (games and apps): the extension list the Games & apps panel loads, as
// GamesAndAppsViewModel.LoadTrayExtensions builds it from the program's container: the
// TrayExtensionsConfigurationReader, then the ExtensionsListItemViewModelFactory. Extensions are
// installed under SOFTWARE\Tobii\Extensions (Mono's registry; each names an InstallPath holding an
// ExtensionConfig.json), the bundled list is the program's extensions.json, and the list is
// filtered by the branding stand-in's code name. The bundled list names no brandings, so every
// edition keeps all of it. An installed item runs its executable, any other opens its download link.
namespace Tray.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using Castle.Windsor;
    using Microsoft.Win32;
    using Tobii.EyeX.Interaction.Tray.TrayExtensions;
    using Tobii.EyeX.Interaction.Tray.Utils;
    using Tobii.EyeX.Interaction.UI.Common.Localization;
    using Xunit;

    [Collection(RegistryValues.Collection)]
    public class GamesAndAppsTests : IDisposable
    {
        private const string Extensions = @"SOFTWARE\Tobii\Extensions\";
        private const string OverwolfLink = "https://overwolf.example/";
        private const string GazePointLink = "https://gazepoint.example/";

        private readonly RegistryValues _registry = new RegistryValues();
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        private readonly IWindsorContainer _container = TestProgram.CreateContainer();

        public void Dispose()
        {
            _container.Dispose();
            _registry.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void InstalledAndBundledExtensions_ListedWithExecutableOrDownloadLink()
        {
            var game = Install(Registry.CurrentUser, "EyeGame", "Eye Game", "game.exe");
            _registry.Set(Registry.LocalMachine, RegistryValues.Branding, "CodeName", "Tobii.Generic");

            Assert.Equal(new[]
            {
                ("Eye Game", game),
                (LanguageResources.GamesAndAppsView_PrimaryHeading_Overwolf, OverwolfLink),
                (LanguageResources.GamesAndAppsView_PrimaryHeading_GazePoint, GazePointLink),
            }, Items());
        }

        [Fact]
        public void SameName_MachineBeforeUserBeforeBundled_BrokenEntriesSkipped()
        {
            var machineGame = Install(Registry.LocalMachine, "EyeGame", "Eye Game", "machine.exe");
            Install(Registry.CurrentUser, "EyeGame", "Eye Game", "user.exe");
            var overwolf = Install(Registry.CurrentUser, "Overwolf", LanguageResources.GamesAndAppsView_PrimaryHeading_Overwolf, "overwolf.exe");
            // A key with no values, and one whose folder holds no ExtensionConfig.json.
            _registry.Set(Registry.CurrentUser, Extensions + "Empty", "InstallPath", null);
            _registry.Set(Registry.CurrentUser, Extensions + "NoConfig", "InstallPath", _folder);

            Assert.Equal(new[]
            {
                ("Eye Game", machineGame),
                (LanguageResources.GamesAndAppsView_PrimaryHeading_Overwolf, overwolf),
                (LanguageResources.GamesAndAppsView_PrimaryHeading_GazePoint, GazePointLink),
            }, Items());
        }

        /// <summary>Installs an extension as its installer does; returns the executable's full path.</summary>
        private string Install(RegistryKey root, string key, string name, string executable)
        {
            var folder = Directory.CreateDirectory(Path.Combine(_folder, root.Name, key)).FullName;
            File.WriteAllText(Path.Combine(folder, "ExtensionConfig.json"), $"{{\"name\":\"{name}\",\"executablepath\":\"{executable}\"}}");
            _registry.Set(root, Extensions + key, "InstallPath", folder);
            return Path.Combine(folder, executable);
        }

        private (string, string)[] Items()
        {
            var extensions = _container.Resolve<ITrayExtensionsConfigurationReader>().LoadTrayExtensions();
            return _container.Resolve<IExtensionsListItemViewModelFactory>().CreateForTrayExtensions(extensions)
                .Select(item => (item.Name, item.PathToExecute)).ToArray();
        }
    }
}
