/*
 * Reads installer and voucher data from the Windows registry. Bundle version and account come from
 * machine-wide updater keys and are cached in fields once non-empty. The stored voucher comes from
 * the current user's voucher key on every call. Registry errors are logged as warnings instead of
 * being thrown.
 */
using Microsoft.Win32;

using System;

using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Tray.Vouchers;
using Tobii.EyeX.Interaction.Tray.ViewModels;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public class RegistryTobiiDataProvider : IRegistryTobiiDataProvider
    {
        private string _bundleVersion = string.Empty;
        private string _bundleAccount = string.Empty;

        private const string VoucherRegistryKey = @"SOFTWARE\Tobii\Vouchers";
        private const string BundleRegistryKey = @"SOFTWARE\Tobii\TobiiUpdater\EyeXBundle";
        private const string UpdaterRegistryKey = @"SOFTWARE\Tobii\TobiiUpdater";

        public string GetBundleVersion()
        {
            // Only a non-empty value is cached; a null or empty result, for example from a missing
            // key, leads to another registry read on the next call.
            if (!string.IsNullOrEmpty(_bundleVersion))
            {
                return _bundleVersion;
            }

            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(BundleRegistryKey))
                {
                    // A missing key gives null through the null-conditional chain. A missing value
                    // makes ToString throw, and the catch logs it while the field keeps its
                    // previous value.
                    _bundleVersion = key?.GetValue(@"Version").ToString();
                    this.LogInfo("Tobii Bundle Version: " + _bundleVersion);
                }
            }
            catch (Exception ex)
            {
                this.LogWarning($"{nameof(GetBundleVersion)} - Cannot access registry to get bundle version with {ex}");

            }

            return _bundleVersion;
        }

        public string GetBundleAccount()
        {
            if (!string.IsNullOrEmpty(_bundleAccount))
            {
                return _bundleAccount;
            }

            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(UpdaterRegistryKey))
                {
                    _bundleAccount = key?.GetValue(@"Account").ToString();
                    this.LogInfo("Tobii Bundle Account: " + _bundleAccount);
                }
            }
            catch (Exception ex)
            {
                this.LogWarning($"{nameof(GetBundleAccount)} - Cannot access registry to get bundle account with {ex}");

            }

            return _bundleAccount;
        }

        public VoucherMessage GetStoredVoucherInfo()
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(VoucherRegistryKey,RegistryKeyPermissionCheck.ReadSubTree);
                var campaignId = key?.GetValue("CampaignId");

                // A missing key or a missing CampaignId value means there is no stored voucher.
                if (campaignId == null)
                {
                    return null;
                }

                // Notified must hold text that Convert.ToBoolean accepts, such as "True" or
                // "false"; otherwise, or when the value is missing, the exception is caught and
                // null is returned.
                var notified = Convert.ToBoolean(key.GetValue("Notified").ToString());

                // Only the campaign id and the notified flag are filled in; the other message
                // fields are empty strings and false.
                return new VoucherMessage(string.Empty,
                                          string.Empty,
                                          false,
                                          string.Empty,
                                          campaignId.ToString(),
                                          notified);
            }
            catch (Exception exception)
            {
                this.LogWarning("Vouchers - Exception while loading vouchers" + exception.Message);
                return null;
            }
        }
    }
}
