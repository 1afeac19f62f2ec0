/*
 * Provides the tray icon's right-click menu as a WinForms ContextMenuStrip that is emptied and
 * rebuilt each time it opens. The constructor registers the instance with the tray icon. Each
 * opening records a statistic, clears Items and raises ContextMenuOpening, so subscribers add
 * fresh entries through AddTrayContextMenuItem and AddSeparator. Closing records whether an item
 * was clicked and raises ContextMenuClosed. The Simulate and query methods drive and inspect the
 * same paths by item name, without user input.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Tray.TrayIcon;

namespace Tobii.EyeX.Interaction.Tray.TrayMenu
{
    public class TrayContextMenu : ContextMenuStrip, ITrayContextMenu
    {
        private readonly IStatisticsRecorder _statisticsRecorder;

        public TrayContextMenu(ITrayIcon trayIcon, IStatisticsRecorder statisticsRecorder)
        {
            _statisticsRecorder = statisticsRecorder;
            trayIcon.TrayContextMenu = this;
        }

        protected override void OnOpening(CancelEventArgs e)
        {
            base.OnOpening(e);
            _statisticsRecorder.Record("usages.systemtray.open");
            // This is set after the base call, so any cancellation from the base or from Opening
            // subscribers is undone; the items only exist once the ContextMenuOpening handlers
            // below have added them.
            e.Cancel = false;

            // Clearing first means handlers must add every entry on each opening; otherwise
            // entries from the previous opening would remain and be duplicated. Both events pass
            // null EventArgs, so subscribers must not read them.
            Items.Clear();
            ContextMenuOpening?.Invoke(this, null);
        }

        protected override void OnClosed(ToolStripDropDownClosedEventArgs e)
        {
            base.OnClosed(e);
            // A click on an item records the key with a null detail; any other close reason, such
            // as clicking outside the menu, adds "without.selection".
            _statisticsRecorder.Record("usages.systemtray.closed", e.CloseReason == ToolStripDropDownCloseReason.ItemClicked ? null : "without.selection");
            ContextMenuClosed?.Invoke(this, null);
        }

        public event EventHandler ContextMenuOpening;
        public event EventHandler ContextMenuClosed;

        public void AddTrayContextMenuItem(string name, string text, Action onClick, bool enabled = true, bool isChecked = false, TrayContextMenuIcon trayContextMenuIcon = TrayContextMenuIcon.None, bool bold = false)
        {
            // name becomes the item's Name, which is the key that ClickOnMenuItem,
            // IsMenuItemEnabled and IsMenuItemAvailable look up later.
            var item = new ToolStripMenuItem(text, null, (o, a) => onClick(), name)
            {
                Checked = isChecked,
                Enabled = enabled,
                CheckState = isChecked ? CheckState.Checked : CheckState.Unchecked
            };

            if (bold)
            {
                var fnt = item.Font;
                // Builds a new font from the item's current family and size, so only the style
                // changes.
                item.Font = new System.Drawing.Font(fnt.FontFamily, fnt.Size, System.Drawing.FontStyle.Bold);
            }

            Items.Add(item);
        }

        public void AddSeparator()
        {
            Items.Add(new ToolStripSeparator());
        }

        public void Halt()
        {
            Items.Clear();
        }

        public void SimulateOpen()
        {
            // Runs the opening path directly with Cancel false: the statistic, the clearing and
            // ContextMenuOpening all happen without the menu being displayed.
            OnOpening(new CancelEventArgs(false));
        }

        public void SimulateClose()
        {
            // Runs the same closing path as a real close: statistics and ContextMenuClosed.
            OnClosed(new ToolStripDropDownClosedEventArgs(ToolStripDropDownCloseReason.CloseCalled));
        }

        public void ClickOnMenuItem(string name)
        {
            this.LogInfo("Simulate click on item " + name);
            // A missing name is logged and ignored; otherwise PerformClick runs the item's Click
            // handler, which calls the onClick given when the item was added.
            if (!Items.ContainsKey(name))
            {
                this.LogInfo("No item " + name + " found");
                return;
            }
            Items[name].PerformClick();
        }

        public bool IsMenuItemEnabled(string name)
        {
            this.LogInfo("Check if menu item is enabled " + name);
            if (!Items.ContainsKey(name))
            {
                this.LogInfo("No item " + name + " found");
                return false;
            }
            return Items[name].Enabled;
        }

        public bool IsMenuItemAvailable(string name)
        {
            this.LogInfo("Check if menu item is available " + name);
            return Items.ContainsKey(name);
        }
    }
}
