/*
 * Holds string constants used as statistics keys, written as lowercase dot-separated names. They
 * are grouped in nested static classes for the OOB flow, parameters, profiles and vouchers, and
 * the tray, panel, extension and message board keys sit at the top level. Because each is a const,
 * its value is copied into every caller at compile time, so a changed value reaches other
 * assemblies only after they are rebuilt. Nothing here computes anything: the exact strings are
 * what gets recorded, so their spelling must stay as it is.
 */
namespace Tobii.EyeX.Interaction.Tray
{
    public static class TrayStatisticsKeys
    {
        /// <summary>
        /// Keys for steps of the OOB flow, all under the oobe prefix: start, the EULA page,
        /// configuration, and opening the intro or the tray.
        /// </summary>
        public static class OOBE
        {
            public const string Start = "oobe.start";
            public const string ShowEulaPage = "oobe.show.eulapage";
            public const string StartConfiguration = "oobe.start.configuration";
            public const string ConfigurationExists = "oobe.configuration.exists";
            public const string OpenIntro = "oobe.open.intro";
            public const string OpenTray = "oobe.open.tray";
        }

        /// <summary>
        /// Notification usage keys; the handled key is the plain key with one more segment added.
        /// </summary>
        public const string UsagesTrayNotification = "usages.systemtray.notification";
        public const string UsagesTrayNotificationHandled = "usages.systemtray.notification.handled";
        public const string UsagesSystemTrayOpen = "usages.systemtray.open";
        public const string UsagesSystemTrayClosed = "usages.systemtray.closed";

        /// <summary>
        /// Menu selection keys; the values carry the usages.systemtray prefix but not the word
        /// selection used in the constant names.
        /// </summary>
        public const string UsagesSystemTraySelectionSettingUserProfile = "usages.systemtray.settinguserprofile";
        public const string UsagesSystemTraySelectionRecalibrate = "usages.systemtray.recalibrate";
        public const string UsagesSystemTraySelectionDisplaySetup = "usages.systemtray.displaysetup";
        public const string UsagesSystemTrayMessageDisplaySetup = "usages.systemtray.message.displaysetup";
        public const string UsagesSystemTraySelectionTroubleshoot = "usages.systemtray.troubleshoot";
        public const string UsagesSystemTraySelectionCreateProfile = "usages.systemtray.ceateprofile";
        public const string UsagesSystemTraySelectionLaunchconfiguration = "usages.systemtray.launchconfiguration";
        public const string UsagesSystemTraySelectionLaunchSettings = "usages.systemtray.launchsettings";
        public const string UsagesSystemTraySelectionEyeTrackerEnabled = "usages.systemtray.eyetrackerenabled";
        public const string UsagesSystemTraySelectionLaunchTroubleShoot = "usages.systemtray.launchtroubleshoot";
        public const string UsagesSystemTraySelectionQuit = "usages.systemtray.quit";
        /// <summary>
        /// Holds the same value as UsagesSystemTrayOpen, so statistics recorded under either
        /// constant land on one key and cannot be told apart by key.
        /// </summary>
        public const string UsagesSystemTraySelectionOpen = "usages.systemtray.open";
        public const string UsageTrayPanelEdidClick = "usage.traypaneledied.click";
        public const string UsagesTrayIconLeftClick = "usages.trayicon.leftclick";
        public const string UsagesTrayIconRightClick = "usages.trayicon.rightclick";

        /// <summary>
        /// Panel lifecycle keys under the traypanel prefix: opened, closing and closed.
        /// </summary>
        public const string TrayPanelOpened = "traypanel.opened";
        public const string TrayPanelClosed = "traypanel.closed";
        public const string TrayPanelClosing = "traypanel.closing";

        /// <summary>
        /// Extension keys under the extension prefix; the click constants all end in .click.
        /// </summary>
        public const string ExtensionStarted = "extension.started";
        public const string ExtensionGotoTobiiGaming = "extension.gototobiigaming.click";
        public const string ExtensionFindGamesClick = "extension.findgames.click";
        public const string ExtensionGameHubDownloadClick = "extension.gamehubdownload.click";
        public const string ExtensionFeatureClick = "extension.feature.click";
        public const string ExtensionVoucherClick = "extension.voucher.click";
        public const string ExtensionVoucherShow = "extension.voucher.show";
        public const string ExtensionPanelOpen = "extension.panel.open";

        /// <summary>
        /// Show and click key pairs for each of three message board items: get started, default and
        /// voucher.
        /// </summary>
        public const string MessageBoardGetStartedShow = "messageboard.getstarted.show";
        public const string MessageBoardGetStartedClick = "messageboard.getstarted.click";
        public const string MessageBoardDefaultShow = "messageboard.default.show";
        public const string MessageBoardDefaultClick = "messageboard.default.click";
        public const string MessageBoardVoucherShow = "messageboard.voucher.show";
        public const string MessageBoardVoucherClick = "messageboard.voucher.click";

        public const string EnableEyeTrackingClick = "tray.eyetracking.enable.click";
        public const string DisableEyeTrackingClick = "tray.eyetracking.disable.click";
        public const string DisplaySetupOpenedClick = "display.setup.opened.click";
        public const string GotoSupport = "tray.gotosupport";

        /// <summary>
        /// Values kept apart from the keys: short labels such as left.click and oobe instead of
        /// full event keys.
        /// </summary>
        public static class Parameters
        {
            public const string WithoutSelection = "without.selection";
            public const string LeftClick = "left.click";
            public const string Other = "other";
            public const string OOBE = "oobe";
        }

        /// <summary>
        /// Profile keys, all under the profiles prefix; the guest shortcut key adds one segment to
        /// the guest profile key.
        /// </summary>
        public static class Profiles
        {
            public const string CreateProfile = "profiles.create.profile";
            public const string DeleteProfile = "profiles.delete.profile";
            public const string SwitchProfile = "profiles.switch.profile";
            public const string GuestProfile = "profiles.guest.profile";
            public const string GuestProfileShortcut = "profiles.guest.profile.shortcut";
            public const string TestAndRecalibrate = "profiles.test.and.recalibrate";
        }

        /// <summary>
        /// Voucher keys; unlike the other groups these two share no prefix, one starting with new
        /// and the other with voucher.
        /// </summary>
        public static class Voucher
        {
            public const string NewVoucherReceived = "new.voucher.received";
            public const string VoucherRedeemed = "voucher.redeemed";
        }
    }
}
