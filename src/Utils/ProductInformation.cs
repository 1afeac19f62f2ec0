/*
 * Decides once, at construction, whether a lite product bundle is installed by checking a registry
 * value for the text lite in any letter case.
 */
using Microsoft.Win32;
using Tobii.Common.Logging;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public class ProductInformation : IProductInformation
    {
        public ProductInformation()
        {
            LiteSoftwareInstalled = HasLiteBundleInstalled();
        }

        public bool LiteSoftwareInstalled { get; private set; }

        private bool HasLiteBundleInstalled()
        {
            try
            {
                // Opens the key read-only. A missing key gives null, and the null-conditional read
                // then gives a null value and a false result.
                using (var rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Tobii\TobiiUpdater", false))
                {
                    var productAccount = rk?.GetValue("Account");
                    // A case-insensitive substring test, so a value such as ProLite or LITE
                    // matches. Registry read errors are logged and also give false.
                    if (productAccount != null && productAccount.ToString().ToLowerInvariant().Contains("lite"))
                    {
                        this.LogInfo("Lite bundle is installed");
                        return true;
                    }
                }
            }
            catch (System.Exception e)
            {
                this.LogWarning("Failed to read registry key account " + e);
            }

            this.LogInfo("Lite bundle is not installed");
            return false;
        }
    }
}
