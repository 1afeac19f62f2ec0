// Stand-in for the maker's localization library (Tobii.EyeX.Interaction.UI.Common.Localization):
// LanguageResources, one static string per key the tray reads, backed by LanguageResources.resx in
// this folder (embedded as Tobii.EyeX.Interaction.UI.Common.Localization.LanguageResources.resources).
// Keys that the tray looks up by name (extension names and button texts) go through ResourceManager
// and return null when the .resx has no such key.
namespace Tobii.EyeX.Interaction.UI.Common.Localization
{
    using System.Resources;

    public static class LanguageResources
    {
        public static ResourceManager ResourceManager { get; } =
            new ResourceManager("Tobii.EyeX.Interaction.UI.Common.Localization.LanguageResources", typeof(LanguageResources).Assembly);

        public static string DimScreenFeatureNotification_MessageBody_DefaultAfterOOB => ResourceManager.GetString("DimScreenFeatureNotification_MessageBody_DefaultAfterOOB");
        public static string DimScreenFeatureNotification_MessageBody_DefaultBeforeOOB => ResourceManager.GetString("DimScreenFeatureNotification_MessageBody_DefaultBeforeOOB");
        public static string DimScreenFeatureNotification_MessageBody_Lite => ResourceManager.GetString("DimScreenFeatureNotification_MessageBody_Lite");
        public static string DimScreenFeatureNotification_MessageHeading_Default => ResourceManager.GetString("DimScreenFeatureNotification_MessageHeading_Default");
        public static string DimScreenFeatureNotification_MessageHeading_Lite => ResourceManager.GetString("DimScreenFeatureNotification_MessageHeading_Lite");
        public static string GamesAndAppsView_Button_RedeemVoucher => ResourceManager.GetString("GamesAndAppsView_Button_RedeemVoucher");
        public static string GamesAndAppsView_PrimaryHeading_GazePoint => ResourceManager.GetString("GamesAndAppsView_PrimaryHeading_GazePoint");
        public static string GamesAndAppsView_PrimaryHeading_Intro => ResourceManager.GetString("GamesAndAppsView_PrimaryHeading_Intro");
        public static string GamesAndAppsView_PrimaryHeading_Overwolf => ResourceManager.GetString("GamesAndAppsView_PrimaryHeading_Overwolf");
        public static string GamesAndAppsView_PrimaryHeading_ProductOverview => ResourceManager.GetString("GamesAndAppsView_PrimaryHeading_ProductOverview");
        public static string GamesAndAppsView_PrimaryHeading_Voucher => ResourceManager.GetString("GamesAndAppsView_PrimaryHeading_Voucher");
        public static string General_Button_Start => ResourceManager.GetString("General_Button_Start");
        public static string General_Button_TobiiGamingCom => ResourceManager.GetString("General_Button_TobiiGamingCom");
        public static string General_MessageBody_UpdatingDescription => ResourceManager.GetString("General_MessageBody_UpdatingDescription");
        public static string ProfileView_PrimaryHeading_Guest => ResourceManager.GetString("ProfileView_PrimaryHeading_Guest");
        public static string ProfileView_SecondaryHeading_Calibrate => ResourceManager.GetString("ProfileView_SecondaryHeading_Calibrate");
        public static string ProfileView_SecondaryHeading_NewGuest => ResourceManager.GetString("ProfileView_SecondaryHeading_NewGuest");
        public static string ProfileView_SecondaryHeading_TestImproveCalibration => ResourceManager.GetString("ProfileView_SecondaryHeading_TestImproveCalibration");
        public static string SendFeedback_Body_WriteFeedbackHere => ResourceManager.GetString("SendFeedback_Body_WriteFeedbackHere");
        public static string SoftwareUpdate_MessageBody_NoNewUpdates => ResourceManager.GetString("SoftwareUpdate_MessageBody_NoNewUpdates");
        public static string SoftwareUpdate_MessageBody_ProblemFetchingUpdate => ResourceManager.GetString("SoftwareUpdate_MessageBody_ProblemFetchingUpdate");
        public static string SoftwareUpdate_MessageBody_ProblemFetchingUpdateFatal => ResourceManager.GetString("SoftwareUpdate_MessageBody_ProblemFetchingUpdateFatal");
        public static string SoftwareUpdate_MessageBody_UpdateFinishedBody2 => ResourceManager.GetString("SoftwareUpdate_MessageBody_UpdateFinishedBody2");
        public static string SoftwareUpdate_MessageHeading_NoUpdatesTitle => ResourceManager.GetString("SoftwareUpdate_MessageHeading_NoUpdatesTitle");
        public static string SoftwareUpdate_MessageHeading_WeAreSorry => ResourceManager.GetString("SoftwareUpdate_MessageHeading_WeAreSorry");
        public static string TrayIcon_ToolTip_AwareNotConfigured => ResourceManager.GetString("TrayIcon_ToolTip_AwareNotConfigured");
        public static string TrayIcon_ToolTip_Configuring => ResourceManager.GetString("TrayIcon_ToolTip_Configuring");
        public static string TrayIcon_ToolTip_Error => ResourceManager.GetString("TrayIcon_ToolTip_Error");
        public static string TrayIcon_ToolTip_EyeTrackingNotConfigured => ResourceManager.GetString("TrayIcon_ToolTip_EyeTrackingNotConfigured");
        public static string TrayIcon_ToolTip_Loading => ResourceManager.GetString("TrayIcon_ToolTip_Loading");
        public static string TrayIcon_ToolTip_NoClientConnected => ResourceManager.GetString("TrayIcon_ToolTip_NoClientConnected");
        public static string TrayIcon_ToolTip_NoEyeTrackerConnected => ResourceManager.GetString("TrayIcon_ToolTip_NoEyeTrackerConnected");
        public static string TrayIcon_ToolTip_ShuttingDown => ResourceManager.GetString("TrayIcon_ToolTip_ShuttingDown");
        public static string TrayIcon_ToolTip_Tracking => ResourceManager.GetString("TrayIcon_ToolTip_Tracking");
        public static string TrayIcon_ToolTip_TrackingIsDisabled => ResourceManager.GetString("TrayIcon_ToolTip_TrackingIsDisabled");
        public static string TrayIcon_ToolTip_UpdatingFirmware => ResourceManager.GetString("TrayIcon_ToolTip_UpdatingFirmware");
        public static string TrayIcon_ToolTip_VRHeadsetConnected => ResourceManager.GetString("TrayIcon_ToolTip_VRHeadsetConnected");
        public static string TrayMenu_RightClickMenu_Open => ResourceManager.GetString("TrayMenu_RightClickMenu_Open");
        public static string TrayMenu_RightClickMenu_Quit => ResourceManager.GetString("TrayMenu_RightClickMenu_Quit");
        public static string TrayNotifiationManagerStatusChanged_MessageBody_DuplicateScreenMessage => ResourceManager.GetString("TrayNotifiationManagerStatusChanged_MessageBody_DuplicateScreenMessage");
        public static string TrayNotifiationManagerStatusChanged_MessageHeading_DuplicateScreenMessage => ResourceManager.GetString("TrayNotifiationManagerStatusChanged_MessageHeading_DuplicateScreenMessage");
        public static string TrayNotification_MessageBody_AutoupdateBrokenText => ResourceManager.GetString("TrayNotification_MessageBody_AutoupdateBrokenText");
        public static string TrayNotification_MessageBody_TryEyeTracking => ResourceManager.GetString("TrayNotification_MessageBody_TryEyeTracking");
        public static string TrayNotification_MessageBody_UpdateAvailableMessage => ResourceManager.GetString("TrayNotification_MessageBody_UpdateAvailableMessage");
        public static string TrayNotification_MessageHeading_AutoupdateBrokenHeader => ResourceManager.GetString("TrayNotification_MessageHeading_AutoupdateBrokenHeader");
        public static string TrayNotification_MessageHeading_TryEyeTracking => ResourceManager.GetString("TrayNotification_MessageHeading_TryEyeTracking");
        public static string TrayNotification_MessageHeading_UpdateAvailableTitle => ResourceManager.GetString("TrayNotification_MessageHeading_UpdateAvailableTitle");
        public static string TrayPanelBoard_Button_ClaimVoucher => ResourceManager.GetString("TrayPanelBoard_Button_ClaimVoucher");
        public static string TrayPanelBoard_Button_GetStarted => ResourceManager.GetString("TrayPanelBoard_Button_GetStarted");
        public static string TrayPanelBoard_TrayPanelMessage_DefaultMessage => ResourceManager.GetString("TrayPanelBoard_TrayPanelMessage_DefaultMessage");
        public static string TrayPanelBoard_TrayPanelMessage_DefaultMessageGames => ResourceManager.GetString("TrayPanelBoard_TrayPanelMessage_DefaultMessageGames");
        public static string TrayPanelBoard_TrayPanelMessage_DefaultMessageLite => ResourceManager.GetString("TrayPanelBoard_TrayPanelMessage_DefaultMessageLite");
        public static string TrayPanelBoard_TrayPanelMessage_GettingStarted => ResourceManager.GetString("TrayPanelBoard_TrayPanelMessage_GettingStarted");
        public static string TrayPanelBoard_TrayPanelMessage_GettingStartedGames => ResourceManager.GetString("TrayPanelBoard_TrayPanelMessage_GettingStartedGames");
        public static string TrayPanelBoard_TrayPanelMessage_GettingStartedLite => ResourceManager.GetString("TrayPanelBoard_TrayPanelMessage_GettingStartedLite");
        public static string TrayPanel_TrayPanelMessage_AwareIsDisabled => ResourceManager.GetString("TrayPanel_TrayPanelMessage_AwareIsDisabled");
        public static string TrayPanel_TrayPanelMessage_ClickToContactSupport => ResourceManager.GetString("TrayPanel_TrayPanelMessage_ClickToContactSupport");
        public static string TrayPanel_TrayPanelMessage_Configuring => ResourceManager.GetString("TrayPanel_TrayPanelMessage_Configuring");
        public static string TrayPanel_TrayPanelMessage_ConfirmScreenAdjustments => ResourceManager.GetString("TrayPanel_TrayPanelMessage_ConfirmScreenAdjustments");
        public static string TrayPanel_TrayPanelMessage_EyeTrackerIsDisabled => ResourceManager.GetString("TrayPanel_TrayPanelMessage_EyeTrackerIsDisabled");
        public static string TrayPanel_TrayPanelMessage_Loading => ResourceManager.GetString("TrayPanel_TrayPanelMessage_Loading");
        public static string TrayPanel_TrayPanelMessage_NoEyeTrackerConnected => ResourceManager.GetString("TrayPanel_TrayPanelMessage_NoEyeTrackerConnected");
        public static string TrayPanel_TrayPanelMessage_PleaseConfigureYourEyeTracker => ResourceManager.GetString("TrayPanel_TrayPanelMessage_PleaseConfigureYourEyeTracker");
        public static string TrayPanel_TrayPanelMessage_PleaseCreateAUserProfile => ResourceManager.GetString("TrayPanel_TrayPanelMessage_PleaseCreateAUserProfile");
        public static string TrayPanel_TrayPanelMessage_PleaseEnableTrackedMonitor => ResourceManager.GetString("TrayPanel_TrayPanelMessage_PleaseEnableTrackedMonitor");
        public static string TrayPanel_TrayPanelMessage_PleaseImproveCalibration => ResourceManager.GetString("TrayPanel_TrayPanelMessage_PleaseImproveCalibration");
        public static string TrayPanel_TrayPanelMessage_PleaseSetupYourDisplay => ResourceManager.GetString("TrayPanel_TrayPanelMessage_PleaseSetupYourDisplay");
        public static string TrayPanel_TrayPanelMessage_UpdatingFirmware => ResourceManager.GetString("TrayPanel_TrayPanelMessage_UpdatingFirmware");
        public static string TrayPanel_TrayPanelMessage_VRHeadsetConnected => ResourceManager.GetString("TrayPanel_TrayPanelMessage_VRHeadsetConnected");
        public static string TurnOnScreenFeatureNotification_MessageBody_DefaultAfterOOB => ResourceManager.GetString("TurnOnScreenFeatureNotification_MessageBody_DefaultAfterOOB");
        public static string TurnOnScreenFeatureNotification_MessageBody_DefaultBeforeOOB => ResourceManager.GetString("TurnOnScreenFeatureNotification_MessageBody_DefaultBeforeOOB");
        public static string TurnOnScreenFeatureNotification_MessageBody_Lite => ResourceManager.GetString("TurnOnScreenFeatureNotification_MessageBody_Lite");
        public static string TurnOnScreenFeatureNotification_MessageHeading_Default => ResourceManager.GetString("TurnOnScreenFeatureNotification_MessageHeading_Default");
        public static string TurnOnScreenFeatureNotification_MessageHeading_Lite => ResourceManager.GetString("TurnOnScreenFeatureNotification_MessageHeading_Lite");
        public static string UpdateView_MessageHeading_CheckForUpdatesHeader => ResourceManager.GetString("UpdateView_MessageHeading_CheckForUpdatesHeader");
        public static string UpdateView_MessageHeading_UpdatingHeader => ResourceManager.GetString("UpdateView_MessageHeading_UpdatingHeader");
    }
}
