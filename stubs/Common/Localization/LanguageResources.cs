// Stand-in for the maker's localization library (Tobii.EyeX.Interaction.UI.Common.Localization):
// LanguageResources, one static string per key the tray reads, backed by LanguageResources.resx in
// this folder (embedded as Tobii.EyeX.Interaction.UI.Common.Localization.LanguageResources.resources).
// Keys that the tray looks up by name (extension names and button texts) go through ResourceManager
// and return null when the .resx has no such key.
namespace Tobii.EyeX.Interaction.UI.Common.Localization
{
    using System.Globalization;
    using System.Resources;

    public static class LanguageResources
    {
        public static ResourceManager ResourceManager { get; } =
            new ResourceManager("Tobii.EyeX.Interaction.UI.Common.Localization.LanguageResources", typeof(LanguageResources).Assembly);

        /// <summary>The culture to look texts up for; null means the current UI culture.</summary>
        public static CultureInfo Culture { get; set; }

        public static string DimScreenFeatureNotification_MessageBody_DefaultAfterOOB => ResourceManager.GetString("DimScreenFeatureNotification_MessageBody_DefaultAfterOOB", Culture);
        public static string DimScreenFeatureNotification_MessageBody_DefaultBeforeOOB => ResourceManager.GetString("DimScreenFeatureNotification_MessageBody_DefaultBeforeOOB", Culture);
        public static string DimScreenFeatureNotification_MessageBody_Lite => ResourceManager.GetString("DimScreenFeatureNotification_MessageBody_Lite", Culture);
        public static string DimScreenFeatureNotification_MessageHeading_Default => ResourceManager.GetString("DimScreenFeatureNotification_MessageHeading_Default", Culture);
        public static string DimScreenFeatureNotification_MessageHeading_Lite => ResourceManager.GetString("DimScreenFeatureNotification_MessageHeading_Lite", Culture);
        public static string GamesAndAppsView_Button_RedeemVoucher => ResourceManager.GetString("GamesAndAppsView_Button_RedeemVoucher", Culture);
        public static string GamesAndAppsView_PrimaryHeading_GazePoint => ResourceManager.GetString("GamesAndAppsView_PrimaryHeading_GazePoint", Culture);
        public static string GamesAndAppsView_PrimaryHeading_Intro => ResourceManager.GetString("GamesAndAppsView_PrimaryHeading_Intro", Culture);
        public static string GamesAndAppsView_PrimaryHeading_Overwolf => ResourceManager.GetString("GamesAndAppsView_PrimaryHeading_Overwolf", Culture);
        public static string GamesAndAppsView_PrimaryHeading_ProductOverview => ResourceManager.GetString("GamesAndAppsView_PrimaryHeading_ProductOverview", Culture);
        public static string GamesAndAppsView_PrimaryHeading_Voucher => ResourceManager.GetString("GamesAndAppsView_PrimaryHeading_Voucher", Culture);
        public static string General_Button_Start => ResourceManager.GetString("General_Button_Start", Culture);
        public static string General_Button_TobiiGamingCom => ResourceManager.GetString("General_Button_TobiiGamingCom", Culture);
        public static string General_MessageBody_UpdatingDescription => ResourceManager.GetString("General_MessageBody_UpdatingDescription", Culture);
        public static string ProfileView_PrimaryHeading_Guest => ResourceManager.GetString("ProfileView_PrimaryHeading_Guest", Culture);
        public static string ProfileView_SecondaryHeading_Calibrate => ResourceManager.GetString("ProfileView_SecondaryHeading_Calibrate", Culture);
        public static string ProfileView_SecondaryHeading_NewGuest => ResourceManager.GetString("ProfileView_SecondaryHeading_NewGuest", Culture);
        public static string ProfileView_SecondaryHeading_TestImproveCalibration => ResourceManager.GetString("ProfileView_SecondaryHeading_TestImproveCalibration", Culture);
        public static string SendFeedback_Body_WriteFeedbackHere => ResourceManager.GetString("SendFeedback_Body_WriteFeedbackHere", Culture);
        public static string SoftwareUpdate_MessageBody_NoNewUpdates => ResourceManager.GetString("SoftwareUpdate_MessageBody_NoNewUpdates", Culture);
        public static string SoftwareUpdate_MessageBody_ProblemFetchingUpdate => ResourceManager.GetString("SoftwareUpdate_MessageBody_ProblemFetchingUpdate", Culture);
        public static string SoftwareUpdate_MessageBody_ProblemFetchingUpdateFatal => ResourceManager.GetString("SoftwareUpdate_MessageBody_ProblemFetchingUpdateFatal", Culture);
        public static string SoftwareUpdate_MessageBody_UpdateFinishedBody2 => ResourceManager.GetString("SoftwareUpdate_MessageBody_UpdateFinishedBody2", Culture);
        public static string SoftwareUpdate_MessageHeading_NoUpdatesTitle => ResourceManager.GetString("SoftwareUpdate_MessageHeading_NoUpdatesTitle", Culture);
        public static string SoftwareUpdate_MessageHeading_WeAreSorry => ResourceManager.GetString("SoftwareUpdate_MessageHeading_WeAreSorry", Culture);
        public static string TrayIcon_ToolTip_AwareNotConfigured => ResourceManager.GetString("TrayIcon_ToolTip_AwareNotConfigured", Culture);
        public static string TrayIcon_ToolTip_Configuring => ResourceManager.GetString("TrayIcon_ToolTip_Configuring", Culture);
        public static string TrayIcon_ToolTip_Error => ResourceManager.GetString("TrayIcon_ToolTip_Error", Culture);
        public static string TrayIcon_ToolTip_EyeTrackingNotConfigured => ResourceManager.GetString("TrayIcon_ToolTip_EyeTrackingNotConfigured", Culture);
        public static string TrayIcon_ToolTip_Loading => ResourceManager.GetString("TrayIcon_ToolTip_Loading", Culture);
        public static string TrayIcon_ToolTip_NoClientConnected => ResourceManager.GetString("TrayIcon_ToolTip_NoClientConnected", Culture);
        public static string TrayIcon_ToolTip_NoEyeTrackerConnected => ResourceManager.GetString("TrayIcon_ToolTip_NoEyeTrackerConnected", Culture);
        public static string TrayIcon_ToolTip_ShuttingDown => ResourceManager.GetString("TrayIcon_ToolTip_ShuttingDown", Culture);
        public static string TrayIcon_ToolTip_Tracking => ResourceManager.GetString("TrayIcon_ToolTip_Tracking", Culture);
        public static string TrayIcon_ToolTip_TrackingIsDisabled => ResourceManager.GetString("TrayIcon_ToolTip_TrackingIsDisabled", Culture);
        public static string TrayIcon_ToolTip_UpdatingFirmware => ResourceManager.GetString("TrayIcon_ToolTip_UpdatingFirmware", Culture);
        public static string TrayIcon_ToolTip_VRHeadsetConnected => ResourceManager.GetString("TrayIcon_ToolTip_VRHeadsetConnected", Culture);
        public static string TrayMenu_RightClickMenu_Open => ResourceManager.GetString("TrayMenu_RightClickMenu_Open", Culture);
        public static string TrayMenu_RightClickMenu_Quit => ResourceManager.GetString("TrayMenu_RightClickMenu_Quit", Culture);
        public static string TrayNotifiationManagerStatusChanged_MessageBody_DuplicateScreenMessage => ResourceManager.GetString("TrayNotifiationManagerStatusChanged_MessageBody_DuplicateScreenMessage", Culture);
        public static string TrayNotifiationManagerStatusChanged_MessageHeading_DuplicateScreenMessage => ResourceManager.GetString("TrayNotifiationManagerStatusChanged_MessageHeading_DuplicateScreenMessage", Culture);
        public static string TrayNotification_MessageBody_AutoupdateBrokenText => ResourceManager.GetString("TrayNotification_MessageBody_AutoupdateBrokenText", Culture);
        public static string TrayNotification_MessageBody_TryEyeTracking => ResourceManager.GetString("TrayNotification_MessageBody_TryEyeTracking", Culture);
        public static string TrayNotification_MessageBody_UpdateAvailableMessage => ResourceManager.GetString("TrayNotification_MessageBody_UpdateAvailableMessage", Culture);
        public static string TrayNotification_MessageHeading_AutoupdateBrokenHeader => ResourceManager.GetString("TrayNotification_MessageHeading_AutoupdateBrokenHeader", Culture);
        public static string TrayNotification_MessageHeading_TryEyeTracking => ResourceManager.GetString("TrayNotification_MessageHeading_TryEyeTracking", Culture);
        public static string TrayNotification_MessageHeading_UpdateAvailableTitle => ResourceManager.GetString("TrayNotification_MessageHeading_UpdateAvailableTitle", Culture);
        public static string TrayPanelBoard_Button_ClaimVoucher => ResourceManager.GetString("TrayPanelBoard_Button_ClaimVoucher", Culture);
        public static string TrayPanelBoard_Button_GetStarted => ResourceManager.GetString("TrayPanelBoard_Button_GetStarted", Culture);
        public static string TrayPanelBoard_TrayPanelMessage_DefaultMessage => ResourceManager.GetString("TrayPanelBoard_TrayPanelMessage_DefaultMessage", Culture);
        public static string TrayPanelBoard_TrayPanelMessage_DefaultMessageGames => ResourceManager.GetString("TrayPanelBoard_TrayPanelMessage_DefaultMessageGames", Culture);
        public static string TrayPanelBoard_TrayPanelMessage_DefaultMessageLite => ResourceManager.GetString("TrayPanelBoard_TrayPanelMessage_DefaultMessageLite", Culture);
        public static string TrayPanelBoard_TrayPanelMessage_GettingStarted => ResourceManager.GetString("TrayPanelBoard_TrayPanelMessage_GettingStarted", Culture);
        public static string TrayPanelBoard_TrayPanelMessage_GettingStartedGames => ResourceManager.GetString("TrayPanelBoard_TrayPanelMessage_GettingStartedGames", Culture);
        public static string TrayPanelBoard_TrayPanelMessage_GettingStartedLite => ResourceManager.GetString("TrayPanelBoard_TrayPanelMessage_GettingStartedLite", Culture);
        public static string TrayPanel_TrayPanelMessage_AwareIsDisabled => ResourceManager.GetString("TrayPanel_TrayPanelMessage_AwareIsDisabled", Culture);
        public static string TrayPanel_TrayPanelMessage_ClickToContactSupport => ResourceManager.GetString("TrayPanel_TrayPanelMessage_ClickToContactSupport", Culture);
        public static string TrayPanel_TrayPanelMessage_Configuring => ResourceManager.GetString("TrayPanel_TrayPanelMessage_Configuring", Culture);
        public static string TrayPanel_TrayPanelMessage_ConfirmScreenAdjustments => ResourceManager.GetString("TrayPanel_TrayPanelMessage_ConfirmScreenAdjustments", Culture);
        public static string TrayPanel_TrayPanelMessage_EyeTrackerIsDisabled => ResourceManager.GetString("TrayPanel_TrayPanelMessage_EyeTrackerIsDisabled", Culture);
        public static string TrayPanel_TrayPanelMessage_Loading => ResourceManager.GetString("TrayPanel_TrayPanelMessage_Loading", Culture);
        public static string TrayPanel_TrayPanelMessage_NoEyeTrackerConnected => ResourceManager.GetString("TrayPanel_TrayPanelMessage_NoEyeTrackerConnected", Culture);
        public static string TrayPanel_TrayPanelMessage_PleaseConfigureYourEyeTracker => ResourceManager.GetString("TrayPanel_TrayPanelMessage_PleaseConfigureYourEyeTracker", Culture);
        public static string TrayPanel_TrayPanelMessage_PleaseCreateAUserProfile => ResourceManager.GetString("TrayPanel_TrayPanelMessage_PleaseCreateAUserProfile", Culture);
        public static string TrayPanel_TrayPanelMessage_PleaseEnableTrackedMonitor => ResourceManager.GetString("TrayPanel_TrayPanelMessage_PleaseEnableTrackedMonitor", Culture);
        public static string TrayPanel_TrayPanelMessage_PleaseImproveCalibration => ResourceManager.GetString("TrayPanel_TrayPanelMessage_PleaseImproveCalibration", Culture);
        public static string TrayPanel_TrayPanelMessage_PleaseSetupYourDisplay => ResourceManager.GetString("TrayPanel_TrayPanelMessage_PleaseSetupYourDisplay", Culture);
        public static string TrayPanel_TrayPanelMessage_UpdatingFirmware => ResourceManager.GetString("TrayPanel_TrayPanelMessage_UpdatingFirmware", Culture);
        public static string TrayPanel_TrayPanelMessage_VRHeadsetConnected => ResourceManager.GetString("TrayPanel_TrayPanelMessage_VRHeadsetConnected", Culture);
        public static string TurnOnScreenFeatureNotification_MessageBody_DefaultAfterOOB => ResourceManager.GetString("TurnOnScreenFeatureNotification_MessageBody_DefaultAfterOOB", Culture);
        public static string TurnOnScreenFeatureNotification_MessageBody_DefaultBeforeOOB => ResourceManager.GetString("TurnOnScreenFeatureNotification_MessageBody_DefaultBeforeOOB", Culture);
        public static string TurnOnScreenFeatureNotification_MessageBody_Lite => ResourceManager.GetString("TurnOnScreenFeatureNotification_MessageBody_Lite", Culture);
        public static string TurnOnScreenFeatureNotification_MessageHeading_Default => ResourceManager.GetString("TurnOnScreenFeatureNotification_MessageHeading_Default", Culture);
        public static string TurnOnScreenFeatureNotification_MessageHeading_Lite => ResourceManager.GetString("TurnOnScreenFeatureNotification_MessageHeading_Lite", Culture);
        public static string UpdateView_MessageHeading_CheckForUpdatesHeader => ResourceManager.GetString("UpdateView_MessageHeading_CheckForUpdatesHeader", Culture);
        public static string UpdateView_MessageHeading_UpdatingHeader => ResourceManager.GetString("UpdateView_MessageHeading_UpdatingHeader", Culture);
    }
}
