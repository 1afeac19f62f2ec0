// Stand-ins for the interaction platform's utilities (Tobii.EyeX.Interaction.Core.Utils) that
// ApplicationLauncher reaches: RegistryHelper (reads string values from one registry key, for real)
// and SOP, the switchable-graphics (Optimus) application profiles. SOP is plain: there is no graphics
// driver to ask here, so it keeps the profiles set through it and answers from them.
namespace Tobii.EyeX.Interaction.Core.Utils
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Win32;

    /// <summary>Reads string values from one registry key.</summary>
    public class RegistryHelper
    {
        private readonly RegistryHive _hive;
        private readonly string _subKey;

        public RegistryHelper(RegistryHive hive, string subKey)
        {
            _hive = hive;
            _subKey = subKey;
        }

        /// <summary>The value as text, or null when the key or the value is missing.</summary>
        public string ReadKey(string valueName)
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(_hive, RegistryView.Default))
                using (var key = baseKey.OpenSubKey(_subKey, false))
                {
                    return key?.GetValue(valueName)?.ToString();
                }
            }
            catch (Exception e) when (e is System.Security.SecurityException || e is UnauthorizedAccessException || e is System.IO.IOException)
            {
                return null;
            }
        }
    }

    public static class SOP
    {
        private static readonly Dictionary<string, string> Profiles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Whether a profile of that name exists.</summary>
        public static bool SOP_CheckProfile(string profileName)
        {
            lock (Profiles)
            {
                return Profiles.ContainsKey(profileName);
            }
        }

        /// <summary>Creates (or replaces) the profile for an executable.</summary>
        public static bool SOP_SetProfile(string profileName, string executableName)
        {
            lock (Profiles)
            {
                Profiles[profileName] = executableName;
                return true;
            }
        }
    }
}
