/*
 * Simulated voucher source that fetches nothing: toggling SimulatedVouchersAvailable fills or
 * empties the voucher dictionary, raises ShowVouchersNotification for each voucher, then raises
 * VoucherListChanged. Run replaces the dictionary and Halt clears it, HideVoucherIcon sets every
 * voucher's Show flag to false, and IsThereVoucherToShow reads those Show flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Interaction.Tray.Vouchers;
using static Tobii.EyeX.Interaction.Tray.Vouchers.VoucherManager;

namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    public class SimulatedVoucherManager : IVoucherManager, ITrayModule
    {
        private bool _simulatedVouchersAvailable;
        /// <summary>
        /// Keyed by an integer id; Run and turning simulated vouchers on replace the instance, so
        /// code holding an earlier reference keeps the old dictionary and sees no later changes.
        /// </summary>
        public Dictionary<int, Voucher> AvailableVouchers { get; private set; } = new Dictionary<int, Voucher>();

        public event ShowVoucherEventHandler ShowVouchersNotification;

        public event EventHandler VoucherListChanged;

        /// <summary>
        /// True when at least one voucher has Show set; false for an empty dictionary.
        /// </summary>
        public bool IsThereVoucherToShow => AvailableVouchers.Values.FirstOrDefault(x => x.Show) != null;
        public bool TrayPanelOpen { get; set; }

        public void Run()
        {
            // Remove any received vouchers when we restart the connection
            this.AvailableVouchers = new Dictionary<int, Voucher>();
        }

        public void Halt()
        {
            // Remove any received vouchers when we halt the connection
            AvailableVouchers.Clear();
        }

        public void HideVoucherIcon()
        {
            foreach (var voucher in AvailableVouchers.Values)
            {
                voucher.Show = false;
            }

            // Signals with no message or link and a false show flag, matching the now-hidden
            // vouchers.
            ShowVouchersNotification?.Invoke(string.Empty, string.Empty, false);
            VoucherListChanged?.Invoke(this, null);
        }

        public void CheckForNewVouchers(string serialNumber)
        {
            // Do nothing
        }

        public bool SimulatedVouchersAvailable
        {
            get
            {
                return _simulatedVouchersAvailable;
            }
            set
            {
                // Only a real change rebuilds the dictionary and raises events.
                if (_simulatedVouchersAvailable == value)
                {
                    return;
                }

                _simulatedVouchersAvailable = value;
                if (_simulatedVouchersAvailable)
                {
                    AvailableVouchers = new Dictionary<int, Voucher>
                    {
                        {
                            12345,
                            new Voucher(
                                "You have a new game!",
                                "http://www.vendor.example/apps",
                                true, 
                                "http://www.vendor.example/Static/img/logo-w.svg",
                                "123")
                        }
                    };
                }
                else
                {
                    AvailableVouchers.Clear();
                }

                // When vouchers are turned off the dictionary is empty, so no notification is
                // raised and only VoucherListChanged fires.
                foreach(var kvp in AvailableVouchers)
                {
                    ShowVouchersNotification?.Invoke(kvp.Value.Message, kvp.Value.Link, kvp.Value.Show);
                }

                VoucherListChanged?.Invoke(this, null);
            }
        }
    }
}
