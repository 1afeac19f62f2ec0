/*
 * Tracks whether the user has accepted the currently installed EULA, and finds the EULA document
 * to show. Acceptance is decided by comparing two version strings under one machine-wide registry
 * key, read through the 32-bit registry view: the installed version and the last acknowledged
 * version. Accepting copies the installed version into the acknowledged value and also sets an
 * in-memory flag. That flag makes the property report acceptance for the rest of this instance's
 * life, even if the registry write fails. The EULA path is searched once on first access, trying
 * language-specific file names before the untagged one, and the result, null included, is cached.
 */
using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using Tobii.Common.Logging;
using Tobii.EyeX.Common;

namespace Tobii.EyeX.Interaction.Tray.Oob
{
    public class EulaManager : IEulaManager
    {
        // This is the tobii-core-main-bundle registry key.
        private const string BundleRegistryKey = @"SOFTWARE\Tobii\License";

        private const string AcknowledgedVersionFieldKey = @"AcknowledgedEulaVersion"; // String type
        private const string InstalledVersionFieldKey = @"InstalledEulaVersion"; // String Type

        private readonly Lazy<string> _eulaPathLazy;
        /// <summary>
        /// Set only by AcceptEula; once true it short-circuits the registry comparison and is never
        /// reset.
        /// </summary>
        private bool _isLatestEulaAccepted;

        public EulaManager()
        {
            _eulaPathLazy = new Lazy<string>(FindEulaPath);
        }

        public bool IsInstalledEulaAccepted
        {
            get
            {
                if (_isLatestEulaAccepted)
                {
                    return _isLatestEulaAccepted;
                }
                // Both reads go through Version.TryParse, so a missing, unreadable or malformed
                // value comes back as null and counts as not accepted.
                var installedEulaVersion = ReadInstalledEulaVersionFromRegistry();
                var acceptedEulaVersion = ReadAcceptedEulaVersionFromRegistry();

                if (acceptedEulaVersion == null)
                {
                    return false; // The user never accepted the EULA
                }
                if (installedEulaVersion == null)
                {
                    this.LogError($"{InstalledVersionFieldKey} flag is not set in registry.");
                    return false;
                }
                // Version equality compares all four components and treats unset ones as -1, so an
                // acknowledged "1.2" does not match an installed "1.2.0".
                return acceptedEulaVersion == installedEulaVersion;
            }
        }
        
        public string InstalledEulaPath => _eulaPathLazy.Value;

        /// <summary>
        /// The flag is set before the registry is read, so even when the installed version is
        /// absent and nothing is written, IsInstalledEulaAccepted returns true from then on.
        /// </summary>
        public void AcceptEula()
        {
            _isLatestEulaAccepted = true;
            var installedEulaVersion = ReadInstalledEulaVersionFromRegistry();
            if (installedEulaVersion == null)
            {
                return;
            }
            WriteAcceptedEulaVersion(installedEulaVersion);
        }

        /// <summary>
        /// Tries the full IETF tag of the current UI culture, then its two-letter language name,
        /// then no tag; for a UI culture of fr-CA the suffixes are ".fr-CA", ".fr" and none.
        /// Returns null, after logging an error, when no candidate file exists.
        /// </summary>
        private string FindEulaPath()
        {
            var currentUICulture = CultureInfo.CurrentUICulture;

            // EulaPath might exist with language tag (en-US or nl-BE).
            string eulaPath;
            if (TryFindEulaWithLanguageTag("." + currentUICulture.IetfLanguageTag, out eulaPath))
            {
                return eulaPath;
            }

            // We couldn't find a language tagged EULA with the regional code (en-US),
            // thus we should fall back to regional code-less language tag (en).
            if (TryFindEulaWithLanguageTag("." + currentUICulture.TwoLetterISOLanguageName, out eulaPath))
            {
                return eulaPath;
            }

            // We couldn't find a language tagged EULA with the neutral culture (en),
            // thus we should fall back to the default language (no language tag).
            if (TryFindEulaWithLanguageTag(string.Empty, out eulaPath))
            {
                return eulaPath;
            }

            this.LogError("Could not find the EULA document.");
            return null;
        }

        private bool TryFindEulaWithLanguageTag(string eulaLanguageTag, out string eulaPath)
        {
            eulaPath = null;

            var exePath = EyeXInteractionConstants.GetExePath();
            if (exePath == null)
            {
                return false;
            }
            // Combining with "..\" and normalizing moves one level up from the exe path; for a
            // file path like C:\a\b\app.exe this yields C:\a\b\.
            var dir = Path.GetFullPath(Path.Combine(exePath, @"..\"));

            var eulaFileName = "Tobii Eye Tracking Core SW End-User License Agreement"
                               + eulaLanguageTag + ".rtf";

            // eulaPath is set to the candidate even when the file is missing, so callers must rely
            // on the return value rather than on a non-null path.
            eulaPath = Path.Combine(dir, eulaFileName);
            return File.Exists(eulaPath);
        }

        private Version ReadAcceptedEulaVersionFromRegistry()
        {
            // Every failure, including exceptions from registry access, is logged as a warning and
            // reported as null, so callers never see an exception.
            try
            {
                using (var eulaKey = OpenBundleRegistryKey(writable: false))
                {
                    var eulaValue = eulaKey?.GetValue(AcknowledgedVersionFieldKey);
                    if (eulaValue == null)
                    {
                        return null;
                    }
                    Version version;
                    if (!Version.TryParse(eulaValue.ToString(), out version))
                    {
                        return null;
                    }
                    return version;
                }
            }
            catch (Exception e)
            {
                this.LogWarning($"Couldn't {nameof(ReadAcceptedEulaVersionFromRegistry)} with exception: {e}");
                return null;
            }
        }
        private Version ReadInstalledEulaVersionFromRegistry()
        {
            try
            {
                using (var eulaKey = OpenBundleRegistryKey(writable: false))
                {
                    var eulaValue = eulaKey?.GetValue(InstalledVersionFieldKey);
                    if (eulaValue == null)
                    {
                        return null;
                    }
                    Version version;
                    if (!Version.TryParse(eulaValue.ToString(), out version))
                    {
                        return null;
                    }
                    return version;
                }
            }
            catch (Exception e)
            {
                this.LogWarning($"Couldn't {nameof(ReadInstalledEulaVersionFromRegistry)} with exception: {e}");
                return null;
            }
        }

        private void WriteAcceptedEulaVersion(Version acceptedEulaVersion)
        {
            try
            {
                // Opening HKLM for writing can throw without sufficient rights; the exception is
                // logged and swallowed, leaving only the in-memory flag set by AcceptEula.
                using (var eulaKey = OpenBundleRegistryKey(writable: true))
                {
                    eulaKey?.SetValue(AcknowledgedVersionFieldKey, acceptedEulaVersion.ToString());
                }
            }
            catch (Exception e)
            {
                this.LogWarning($"Couldn't {nameof(WriteAcceptedEulaVersion)} with exception: {e}");
            }
        }

        /// <summary>
        /// Always uses the 32-bit view of HKLM, so on 64-bit Windows the key is looked up under the
        /// WOW6432Node redirection. Returns null when the key does not exist, and the caller
        /// disposes the returned key.
        /// </summary>
        private RegistryKey OpenBundleRegistryKey(bool writable)
        {
            return RegistryKey
                .OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                .OpenSubKey(BundleRegistryKey, writable);
        }
    }
}
