/*
 * Remembers whether the out-of-box flow has already run, as a string value under a machine-wide
 * registry key. When the machine value is missing, reading falls back to an older per-user
 * setting. A hit there is migrated by writing the new value before answering.
 */
using System;
using Microsoft.Win32;
using Tobii.Common.Logging;

namespace Tobii.EyeX.Interaction.Tray.Oob
{
    public class OobInfoStorage : IOobInfoStorage
    {
        private readonly string TobiiEyeXRegistryKey = @"Software\Tobii\EyeX";
        private readonly string HasRunOobFlowValue = "HasRunOOBFlow";

        public bool HasRunOob
        {
            get
            {
                // The value is cast to string, so it is expected to be stored as a string, as
                // SetRegistryValue does.
                var isHasRunOobSet = (string)GetRegistryValue(HasRunOobFlowValue);

                if (isHasRunOobSet == null)
                {
                    isHasRunOobSet = HasAncientOobFlagSet();
                }

                // SetHasRunOob stores the boolean true as a string, which bool.ToString renders as
                // "True", hence the case-insensitive comparison.
                return !string.IsNullOrEmpty(isHasRunOobSet) && isHasRunOobSet.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }

        public void SetHasRunOob()
        {
            SetRegistryValue(HasRunOobFlowValue, true);
        }

        private void SetRegistryValue(string key, object value)
        {
            // Opens the existing key for writing without creating it; if the key is absent,
            // nothing is stored and an error is logged.
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(TobiiEyeXRegistryKey, true))
            {

                if (rk == null)
                {
                    this.LogError("Failed to create key " + TobiiEyeXRegistryKey);
                    return;
                }
                rk.SetValue(key, value, RegistryValueKind.String);
            }
        }

        private object GetRegistryValue(string key)
        {
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(TobiiEyeXRegistryKey))
            {
                if (rk == null)
                {
                    this.LogError("Failed to create key " + TobiiEyeXRegistryKey);
                    return null;
                }
                return rk.GetValue(key);
            }
        }

        /// <summary>
        /// Returns "true" only when the legacy per-user ShouldLaunchTutorial value reads "false" in
        /// any letter case; otherwise returns null, which HasRunOob treats as not run.
        /// </summary>
        private string HasAncientOobFlagSet()
        {
            using (var doneOobFlowKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Tobii\EyeX\PersistentSettings", false))
            {
                if (doneOobFlowKey != null)
                {
                    // Old OOB version; if ShouldLaunchTutorial = false it means that OOB has been run before
                    var doneFirstRun = doneOobFlowKey.GetValue("ShouldLaunchTutorial");
                    if (doneFirstRun != null && doneFirstRun.ToString().ToLowerInvariant() == "false")
                    {
                        //migrate the value to the new system
                        SetHasRunOob();
                        return "true";
                    }
                }
            }
            return null;
        }
    }
}
