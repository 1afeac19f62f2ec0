using System;
using System.Globalization;

namespace Tobii.Internal.BuildInfo
{
    internal static class CompanyInfo
    {
        public const string Company = "Tobii AB";
        public const string CopyrightRange = "2015";

        public static string Copyright
        {
            // Invariant culture keeps the text identical on every locale.
            get { return String.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange); }
        }
    }
}
