// Job 12 (voucher offers): VoucherManager from the program's container, with the engine stand-in
// reporting an Et4C tracker and its serial, asks the local voucher server stand-in (started here on
// a free port, its campaigns file written by each test) through the program's own scrambler,
// packager and HTTP client, and turns the answer into the active voucher, its registry values and
// one notification per campaign. Checks run every second (settings changed in memory only).
namespace Tray.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using Castle.Windsor;
    using Microsoft.Win32;
    using Tobii.EyeX.Interaction.Foundation.Device;
    using Tobii.EyeX.Interaction.Settings.Configuration;
    using Tobii.EyeX.Interaction.Tray.Bootstrap;
    using Tobii.EyeX.Interaction.Tray.TrayNotifications;
    using Tobii.EyeX.Interaction.Tray.Vouchers;
    using Tobii.Interaction.Model;
    using Tobii.Stubs.Voucher;
    using Xunit;

    public class VoucherTests : IDisposable
    {
        /// <summary>
        /// The engine reports this serial, and a campaign is offered only when its match serial
        /// equals it.
        /// </summary>
        private const string Serial = "ET4C-TEST-0001";
        /// <summary>
        /// A key used only by these tests, which replaces the settings' voucher key; it is deleted
        /// before the manager runs and again in Dispose.
        /// </summary>
        private const string RegKey = @"SOFTWARE\Tobii\TrayVoucherTests";

        /// <summary>
        /// GetTempFileName creates the file; WriteCampaign rewrites it, and Dispose deletes it.
        /// </summary>
        private readonly string _campaignsFile = Path.GetTempFileName();
        private readonly IWindsorContainer _container;
        private readonly LocalVoucherServer _server;
        private readonly IVoucherManager _manager;
        private readonly List<UserNotification> _sent = new List<UserNotification>();

        public VoucherTests()
        {
            // The starting campaign matches another serial, so the server offers nothing for this
            // device until a test writes its own campaign.
            WriteCampaign("none", "https://example.com/none", "OTHER-SERIAL");
            TrayBootstrapper.UseSimulator = false;
            TrayBootstrapper.EnableIntegrationTests = false;
            _container = TrayBootstrapper.CreateContainer();
            var data = _container.Resolve<IVoucherData>();
            // The server gets the same shared seed and key as the program's voucher data, so it
            // can read the scrambled requests and answer them.
            _server = new LocalVoucherServer(data.SharedSeed, data.SharedKeyForEncryption, _campaignsFile);

            var settings = _container.Resolve<IUserSettings>();
            // Settings are changed in memory before the manager is resolved, so it is built with
            // this server, key, no start delay and a 1 s interval.
            settings.Vouchers.ServiceUri = _server.ServiceUri;
            settings.Vouchers.VouchersRegKey = RegKey;
            settings.Vouchers.DelayedFromStartTimeS = 0;
            settings.Vouchers.UpdateIntervalS = 1;
            settings.Tray.TrayNotitifcationSettings.MinDelaySinceFirstLaunchMinutes = 0;
            settings.Tray.TrayNotitifcationSettings.MinDelaySinceLastLaunchMinutes = 0;
            Registry.CurrentUser.DeleteSubKeyTree(RegKey, false);

            var context = _container.Resolve<IContext>();
            // The device type and serial are set before the manager exists, so its first check
            // already has both.
            context.SetStateAsync("eyeTracking.info.deviceType", TrackingDeviceType.Et4C).Wait();
            context.SetStateAsync("eyeTracking.info.serialnumber", Serial).Wait();
            var scheduler = _container.Resolve<INonCriticalNotificationScheduler>();
            scheduler.Start();
            SpinWait.SpinUntil(() => scheduler.CanShowNotifications, 5000);

            _manager = _container.Resolve<IVoucherManager>();
            // Adds are made under the same lock that Sent takes, because checks keep running every
            // second while a test reads the list.
            _manager.NotificationSent += (s, n) => { lock (_sent) _sent.Add(n); };
        }

        public void Dispose()
        {
            // The manager is halted before the server is disposed, so no check is left running
            // against a disposed server.
            _manager.Halt();
            _server.Dispose();
            _container.Dispose();
            File.Delete(_campaignsFile);
            Registry.CurrentUser.DeleteSubKeyTree(RegKey, false);
        }

        [Fact]
        public void MatchingCampaign_BecomesActiveVoucher_NotifiedOncePerCampaign()
        {
            WriteCampaign("first", "https://example.com/first", Serial);
            _manager.Run();
            // Several checks answer the same campaign before the server turns to the next one.
            Wait(() => _server.Answered >= 4);
            // The campaign changes only after at least four answers. Exactly two notices are
            // expected, so repeated answers for one campaign give one notice, and a new campaign
            // id gives another.
            WriteCampaign("second", "https://example.com/second", Serial);
            Wait(() => Sent().Count >= 2);

            Assert.Equal("second", _manager.ActiveVoucher.CampaignId);
            // WriteCampaign builds the message as "Offer " plus the id; Arguments carries the link
            // and Ticket the campaign id.
            Assert.Collection(Sent(),
                n => Assert.Equal(("Offer first", "https://example.com/first", "first", NotificationIdentity.Voucher), (n.Message, n.Arguments, n.Ticket, n.Id)),
                n => Assert.Equal(("Offer second", "https://example.com/second", "second", NotificationIdentity.Voucher), (n.Message, n.Arguments, n.Ticket, n.Id)));
        }

        [Fact]
        public void ServerAnswersShowFalse_VoucherAndItsRegistryValuesCleared()
        {
            WriteCampaign("first", "https://example.com/first", Serial);
            var removed = new ManualResetEventSlim();
            // The handler is subscribed before Run, so a removal can never happen before there is
            // a listener.
            _manager.NotificationRemoved += (s, id) => removed.Set();
            _manager.Run();
            // An exact count of one: one answer produces one notice, not one per check.
            Wait(() => Sent().Count == 1);
            // The active campaign id is also written under the test's registry key.
            Assert.Equal("first", StoredValue("CampaignId"));

            // A campaign for another serial means the next answer for this device no longer offers
            // the voucher.
            WriteCampaign("none", "https://example.com/none", "OTHER-SERIAL");

            // The removal must happen within 10 s.
            Assert.True(removed.Wait(10000));
            // A check still in flight may carry the old answer once more; the next ones clear it again.
            Wait(() => _manager.ActiveVoucher == null && StoredValue("CampaignId") == null);
            // The Notified value is removed along with CampaignId.
            Assert.Null(StoredValue("Notified"));
        }

        [Fact]
        public void LinkNotAbsoluteHttp_VoucherIgnored()
        {
            // An ftp link is not an absolute http link, so the voucher is ignored.
            WriteCampaign("ftp", "ftp://example.com/offer", Serial);
            _manager.Run();
            // At least three answers are waited for, so the manager has had more than one answer
            // in which to accept the link.
            Wait(() => _server.Answered >= 3);

            Assert.Null(_manager.ActiveVoucher);
            Assert.Empty(Sent());
            Assert.Null(StoredValue("CampaignId"));
        }

        private void WriteCampaign(string id, string link, string serial)
        {
            // The doubled braces are literal braces in the interpolated string. The result is a
            // single campaign, matched on serial only, with an empty icon.
            File.WriteAllText(_campaignsFile,
                $"{{\"campaigns\":[{{\"campaignId\":\"{id}\",\"message\":\"Offer {id}\",\"link\":\"{link}\",\"iconImg\":\"\",\"match\":{{\"serial\":\"{serial}\"}}}}]}}");
        }

        private List<UserNotification> Sent()
        {
            // A copy is returned under the lock, so callers read a fixed snapshot.
            lock (_sent) return new List<UserNotification>(_sent);
        }

        private static object StoredValue(string name)
        {
            // Returns null when either the key or the value is missing.
            using (var key = Registry.CurrentUser.OpenSubKey(RegKey)) return key?.GetValue(name);
        }

        private static void Wait(Func<bool> condition)
        {
            // Polls for up to 15 s and fails with "timed out" if the condition never holds.
            Assert.True(SpinWait.SpinUntil(condition, 15000), "timed out");
        }
    }
}
