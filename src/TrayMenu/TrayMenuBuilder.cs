/*
 * Fills the tray context menu with an Open entry and a Quit entry each time the menu opens, and
 * turns their clicks into the Open and Quit events. Run subscribes to the menu's
 * ContextMenuOpening and Halt unsubscribes, so items are added only between those two calls; each
 * Run adds one more subscription. Each click records a usage statistic before raising its event
 * with null EventArgs.
 */
using System;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.UI.Common.Localization;

namespace Tobii.EyeX.Interaction.Tray.TrayMenu
{
    public class TrayMenuBuilder : TrayModuleBase
    {
        /// <summary>
        /// These are the item names passed to the menu, so callers can use them with its
        /// ClickOnMenuItem and IsMenuItemEnabled.
        /// </summary>
        public const string OpenTrayId = "OpenTray";
        public const string QuitId = "Quit";

        private readonly ITrayContextMenu _trayContextMenu;
        private readonly IStatisticsRecorder _statisticsRecorder;

        public TrayMenuBuilder(ITrayStateProvider trayStateProvider, ITrayContextMenu trayContextMenu, IStatisticsRecorder statisticsRecorder) : base(trayStateProvider, null)
        {
            _trayContextMenu = trayContextMenu;
            _statisticsRecorder = statisticsRecorder;
        }

        public event EventHandler Quit;
        public event EventHandler Open;

        public override void Run()
        {
            this.LogInfo("Tray menu builder run");
            base.Run();
            _trayContextMenu.ContextMenuOpening += TrayContextMenuContextMenuOpening;
        }

        public override void Halt()
        {
            base.Halt();
            _trayContextMenu.ContextMenuOpening -= TrayContextMenuContextMenuOpening;
        }
        
        private void TrayContextMenuContextMenuOpening(object sender, EventArgs eventArgs)
        {
            LoadMenuItems();
        }

        void LoadMenuItems()
        {
            // Built under the base class's HandleStateChangedLock. Open is added first and in
            // bold, then Quit, and each is keyed by its public id constant.
            lock (HandleStateChangedLock)
            {
                _trayContextMenu.AddTrayContextMenuItem(OpenTrayId,
                                                   LanguageResources.TrayMenu_RightClickMenu_Open,
                                                   HandleOpen,
                                                   bold:true);

                _trayContextMenu.AddTrayContextMenuItem(QuitId,
                                                   LanguageResources.TrayMenu_RightClickMenu_Quit,
                                                   HandleQuit);
            }
        }

        private void HandleOpen()
        {
            this.LogInfo("Open pressed");
            _statisticsRecorder.Record("usages.systemtray.open");
            Open?.Invoke(this, null);
        }

        private void HandleQuit()
        {
            this.LogInfo("Quit pressed");
            _statisticsRecorder.Record("usages.systemtray.quit");
            Quit?.Invoke(this, null);
        }
    }
}
