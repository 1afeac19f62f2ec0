/*
 * Builds the list of tray extensions from three sources in order of precedence. First come
 * per-extension JSON files referenced by the local machine registry, then those referenced by the
 * current user registry, then a JSON resource embedded in the executing assembly. Later sources
 * only add extensions whose Name is not already present. Registry-listed extensions are marked
 * installed, while embedded ones are localized and checked against the Windows Uninstall entries.
 * The result is finally filtered by the branding code name, and every loader catches and logs its
 * own exceptions, so a failing source yields fewer entries rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Tobii.EyeX.Common.Extensions;
using Microsoft.Win32;
using Newtonsoft.Json;

using Tobii.Common.Logging;
using Tobii.EyeX.Branding.Framework;
using Tobii.EyeX.Interaction.UI.Common.Localization;

namespace Tobii.EyeX.Interaction.Tray.TrayExtensions
{
    public class TrayExtensionsConfigurationReader : ITrayExtensionsConfigurationReader
    {
        private readonly IBrandingManager _brandingManager;
        private const string TrayExtensionsRegistryPath = "SOFTWARE\\Tobii\\Extensions";
        private string trayExtensionsFilePath = "Tobii.EyeX.Interaction.Tray.extensions.json";

        public TrayExtensionsConfigurationReader(IBrandingManager brandingManager)
        {
            _brandingManager = brandingManager;
        }

        public List<TrayExtension> LoadTrayExtensions()
        {
            // Load installed list
            var installedExtensions = LoadInstalledExtensions(Registry.LocalMachine);
            var userInstalledExtensions = LoadInstalledExtensions(Registry.CurrentUser);
            MergeLists(userInstalledExtensions, installedExtensions);

            // Load list from local json file
            var localExtensions = LoadExtensionsFromExtensionsJson();
            // Embedded entries have already been renamed to their localized text, so they are
            // matched against registry names by localized name.
            MergeLists(localExtensions, installedExtensions);

            string brandingCodeName = _brandingManager.BrandingCodeName ?? string.Empty;

            // Unless the code name is tobii.allfeatures in any letter case, an extension is
            // dropped when it lists brandings and none of them equals the code name ignoring case.
            // An extension with an empty Brandings list is kept for every branding, and a null
            // code name becomes empty, which matches no listed branding.
            if (brandingCodeName.ToLowerInvariant() != "tobii.allfeatures")
            {
                installedExtensions.RemoveAll(x => x.Brandings.Any() && !x.Brandings.Exists(b => string.Equals(b,
                    brandingCodeName, StringComparison.InvariantCultureIgnoreCase)));
            }
            return installedExtensions;
        }

        private List<TrayExtension> LoadInstalledExtensions(RegistryKey registryKey)
        {
            var extensionsList = new List<TrayExtension>();

            try
            {
                // Opened read-only; when the key is absent, OpenSubKey gives null and an empty
                // list is returned.
                using (var trayExtensionsKey = registryKey
                    .OpenSubKey(TrayExtensionsRegistryPath, RegistryKeyPermissionCheck.ReadSubTree))
                {
                    var subKeyNames = trayExtensionsKey?.GetSubKeyNames();
                    if (subKeyNames != null)
                        foreach (var keyName in subKeyNames)
                        {
                            using var trayExtensionRegKey = trayExtensionsKey.OpenSubKey(keyName);
                            if (trayExtensionRegKey == null) continue;
                            // Subkeys with no values are skipped before InstallPath is read.
                            if (trayExtensionRegKey.ValueCount == 0) continue;
                            var installedExtensionConfigPath = GetInstalledExtensionConfigPath(trayExtensionRegKey);
                            if (!installedExtensionConfigPath.IsNullOrEmpty())
                            {
                                var extensionFromJson = GetInstalledExtensionFromJson(installedExtensionConfigPath);
                                if (extensionFromJson != null)
                                {
                                    extensionsList.Add(extensionFromJson);
                                }
                            }
                        }
                }
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                // An exception stops the loop over the remaining subkeys, but extensions already
                // added are still returned. Access denial is logged as a warning and anything else
                // as an error.
                this.LogWarning($"{nameof(LoadInstalledExtensions)} caught an exception "
                                + unauthorizedAccessException.Message);
            }
            catch (Exception e)
            {
                this.LogError($"{nameof(LoadInstalledExtensions)} caught an exception ", e);
            }

            return extensionsList;
        }

        private List<TrayExtension> LoadExtensionsFromExtensionsJson()
        {
            var trayExtensions = new List<TrayExtension>();
            try
            {
                TrayExtensionsConfiguration parsedExtensionJson;
                // The resource name must match the embedded file exactly; a missing resource
                // yields an empty list rather than an error.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(trayExtensionsFilePath))
                {
                    if (stream == null)
                    {
                        return trayExtensions;
                    }
                    using (var reader = new StreamReader(stream))
                    {
                        parsedExtensionJson =
                            (TrayExtensionsConfiguration) JsonConvert.DeserializeObject(reader.ReadToEnd(),
                                typeof(TrayExtensionsConfiguration));
                    }
                }
                // From here trayExtensions refers to the parsed list, so if a later step throws,
                // the entries processed so far are still returned.
                trayExtensions = parsedExtensionJson.TrayExtensions;
                foreach (var extension in trayExtensions)
                {
                    // The raw Name doubles as the resource key; when no localized text is found,
                    // the name is left unchanged.
                    string localizedExtensionName = LanguageResources.ResourceManager.GetString(extension.Name);
                    if (!localizedExtensionName.IsNullOrEmpty())
                    {
                        extension.Name = localizedExtensionName;
                    }
                    extension.IsInstalled = CheckIfExtensionInstalled(extension);
                }
            }
            catch (Exception serializationEx)
            {
                this.LogWarning($"{nameof(LoadExtensionsFromExtensionsJson)} caught an exception "
                                + serializationEx.Message);
            }
            return trayExtensions;
        }

        private string GetInstalledExtensionConfigPath(RegistryKey registryKey)
        {
            try
            {
                // A missing InstallPath gives just "ExtensionConfig.json", whose directory part is
                // empty, so GetInstalledExtensionFromJson returns null for it.
                return Path.Combine(registryKey.GetValue("InstallPath")?.ToString() ?? string.Empty,
                    "ExtensionConfig.json");
            }
            catch (Exception e)
            {
                this.LogWarning($"{nameof(GetInstalledExtensionConfigPath)} caught an exception " + e.Message);
            }
            return string.Empty;
        }

        private TrayExtension GetInstalledExtensionFromJson(string jsonConfig)
        {
            if (string.IsNullOrWhiteSpace(jsonConfig))
            {
                this.LogWarning("Failed to find path to extension");
                return null;
            }
            try
            {
                // installDir is needed to resolve ExecutablePath; Path.Combine keeps
                // ExecutablePath unchanged when it is already rooted.
                var installDir = Path.GetDirectoryName(jsonConfig);
				if (installDir.IsNullOrEmpty())
				{
					return null;
				}
					
                    using (var fileStream = File.OpenRead(jsonConfig))
                    {
                        using (var streamReader = new StreamReader(fileStream))
                        {
                            var tempConfig = (TrayExtensionInstallInfo) JsonConvert.DeserializeObject(
                                streamReader.ReadToEnd(), typeof(TrayExtensionInstallInfo));
                            tempConfig.ExecutablePath = Path.Combine(installDir, tempConfig.ExecutablePath);
                            // Extensions found through the registry are marked installed without
                            // consulting the Uninstall entries.
                            return new TrayExtension { InstallInfo = tempConfig, Name = tempConfig.Name, IsInstalled = true};
                        }
                    }

            }
            catch (Exception e)
            {
                this.LogWarning($"{nameof(GetInstalledExtensionFromJson)} caught an exception " + e.Message);
            }

            return null;
        }

        private bool CheckIfExtensionInstalled(TrayExtension extension)
        {
            if (extension.InstallInfo == null)
            {
                return false;
            }
            if (extension.InstallInfo.InstallName.IsNullOrEmpty())
            {
                return false;
            }

            // The local machine is checked first. A matching program whose InstallLocation is
            // empty counts as not installed.
            if (!GetProgramInstallLocation(Registry.LocalMachine, extension.InstallInfo.InstallName).IsNullOrEmpty())
            {
                return true;
            }

            if (!GetProgramInstallLocation(Registry.CurrentUser, extension.InstallInfo.InstallName).IsNullOrEmpty())
            {
                return true;
            }
            return false;
        }

        private string GetProgramInstallLocation(RegistryKey regKey, string programDisplayName)
        {
            this.LogDebug("Checking install status of: " + programDisplayName);
            try
            {
                using (var uninstallKey =
                    regKey.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall",
                        RegistryKeyPermissionCheck.ReadSubTree))
                {
                    var subKeyNames = uninstallKey?.GetSubKeyNames();
                    if (subKeyNames != null)
                        foreach (var keyName in subKeyNames)
                        {
                            using var programKey = uninstallKey.OpenSubKey(keyName);
                            var programName = programKey?.GetValue("DisplayName");
                            // DisplayName is compared by exact, case-sensitive equality, and only
                            // the first matching program is used. Its InstallLocation, or empty if
                            // it has none, is returned without looking further.
                            if (programName == null || !Equals(programName, programDisplayName)) continue;
                            return programKey.GetValue("InstallLocation", string.Empty)
                                .ToString();
                        }
                }
            }
            catch (Exception e)
            {
                this.LogDebug($"Method {nameof(GetProgramInstallLocation)} caught an exception while checking install status for "+ programDisplayName + ": " + e.Message);
            }

            // Null means no matching program was found or reading the registry failed;
            // CheckIfExtensionInstalled treats this the same as empty.
            return null;
        }

        private void MergeLists(List<TrayExtension> source, List<TrayExtension> destination)
        {
            foreach (TrayExtension element in source)
            {
                // Names are compared with ordinal ==. Because destination grows during the loop, a
                // later source entry sharing a Name with an earlier one is also skipped; for
                // example, source [A, A] merged into [] gives [A].
                if (!destination.Exists(x => x.Name == element.Name))
                {
                    destination.Add(element);
                }
            }
        }
    }
}
