/*
 * Holds fixed build constants and derives version strings from them. BuildNumber joins Major,
 * Minor and Release with dots under invariant culture ("2.8.0"). AssemblyVersion and Version
 * return that same text, and FullBuildNumber appends Build ("2.8.0.4328").
 */
using System;
using System.Globalization;

namespace Tobii.Internal.BuildInfo
{
    internal static class VersionInfo
    {
        public const string Major =   "2";
        public const string Minor =   "8";
        public const string Release = "0";
        public const string Build =   "4328";
        public const string Prefix  = "";
        public const string Postfix = "";
        public const string BuildDate = "2017-04-05";
        public const string BuildTime = "15:57";
        public const string RevisionNumber = "a7cb3e50c90eb61a8e1e79da928c186ac212fa84";
        public const string ChangeList = "a7cb3e50c90eb61a8e1e79da928c186ac212fa84";
        public const string Platform = "x86";
        public const string Configuration = "Release";
        public const string DeveloperBuildRevision = "65534";

        /// <summary>
        /// This is a literal and is not built from the parts above, so it has to be edited by hand
        /// whenever they change.
        /// </summary>
        public const string BuildName = "2.8.0.4328";

        public static string BuildNumber
        {
            get { return String.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release); }
        }

        public static string AssemblyVersion
        {
            get { return BuildNumber; }
        }

        public static string FullBuildNumber
        {
            get { return String.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build); }
        }

        public static bool IsDeveloperBuild
        {
            // Ordinal string comparison; with Build "4328" and DeveloperBuildRevision "65534" this
            // returns false.
            get { return Build.Equals(DeveloperBuildRevision); }
        }

        public static String Version
        {
            get { return BuildNumber; }
        }
    }
}
