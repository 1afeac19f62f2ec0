/*
 * Derives tray panel texts, links and flow flags from the current branding code name and tracking
 * device type. Every property is computed on each read, so results follow the providers' current
 * values. Changed is raised when the device type changes, so listeners can read the properties
 * again. The messages pick a lite variant for mouse devices first, then a games variant for four
 * code names, then the default. Both links come from one builder and differ only in their intent
 * parameter.
 */
using System;
using System.Text;

using Tobii.EyeX.Branding.Framework;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.UI.Common.Localization;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public class OemIntegrationInfo : IOemIntegrationInfo
    {
        private readonly IBrandingManager _brandingManager;
        private readonly ITrackingDeviceTypeProvider _deviceInformation;

        /// <summary>
        /// Branding code names, compared for exact equality against the branding manager's
        /// BrandingCodeName.
        /// </summary>
        private const string TobiiAllFeatures        = "Tobii.AllFeatures";
        private const string TobiiGeneric            = "Tobii.Generic";
        private const string TobiiPro                = "Tobii.Pro";
        private const string TobiiPeltemex            = "Tobii.Peltemex";
        private const string TobiiMsrEnable          = "Tobii.MsrEnable";
        private const string EstrellaGeneric         = "Estrella.Generic";
        private const string MaverickGeneric         = "Maverick.Generic";
        private const string MaverickGaming          = "Maverick.Gaming";
        private const string MoonshotGeneric         = "Moonshot.Generic";
        
        public OemIntegrationInfo(IBrandingManager brandingManager, ITrackingDeviceTypeProvider deviceInformation)
        {
            _brandingManager = brandingManager;
            _deviceInformation = deviceInformation;
            // Changed carries no data; the new device type passed to this handler is discarded.
            _deviceInformation.DeviceTypeChanged += (sender, type) => Changed?.Raise(this);
        }

        public event EventHandler Changed;

        public string TrayPanelDefaultMessage
        {
            get
            {
                if (_deviceInformation.DeviceType == TrackingDeviceType.Mouse)
                    return LanguageResources.TrayPanelBoard_TrayPanelMessage_DefaultMessageLite;

                // Device type is checked first, so a mouse device gets the lite text even under
                // one of the games brandings. For example, Maverick.Gaming with an eye tracker
                // gives the games message.
                if ((_brandingManager.BrandingCodeName == MaverickGaming) ||
                    (_brandingManager.BrandingCodeName == MoonshotGeneric) ||
                    (_brandingManager.BrandingCodeName == TobiiGeneric) ||
                    (_brandingManager.BrandingCodeName == TobiiAllFeatures))
                {
                    return LanguageResources.TrayPanelBoard_TrayPanelMessage_DefaultMessageGames;
                }

                return LanguageResources.TrayPanelBoard_TrayPanelMessage_DefaultMessage;

            }
        }
        public string TrayPanelGetStartedMessage
        {
            get
            {
                if (_deviceInformation.DeviceType == TrackingDeviceType.Mouse)
                    return LanguageResources.TrayPanelBoard_TrayPanelMessage_GettingStartedLite;

                if ((_brandingManager.BrandingCodeName == MaverickGaming) ||
                    (_brandingManager.BrandingCodeName == MoonshotGeneric) ||
                    (_brandingManager.BrandingCodeName == TobiiGeneric) ||
                    (_brandingManager.BrandingCodeName == TobiiAllFeatures))
                {
                    return LanguageResources.TrayPanelBoard_TrayPanelMessage_GettingStartedGames;
                }

                return LanguageResources.TrayPanelBoard_TrayPanelMessage_GettingStarted;
            }
        }

        public string TrayPanelDefaultMessageLink
        {
            get
            {
                return GetTrayMessageLink("default");
            }
        }
        public string TrayPanelGetStartedMessageLink
        {
            get
            {
                return GetTrayMessageLink("getstarted");
            }
        }
        public bool SkipOobFlow
        {
            get
            {
                // True only when the code name equals TobiiPeltemex.
                return _brandingManager.BrandingCodeName == TobiiPeltemex;
            }
        }
        public bool ShowPreSetupMessages
        {
            get
            {
                // Requires an eye tracker as the device and excludes the TobiiPeltemex branding,
                // so it is false whenever SkipOobFlow is true.
                return ((_deviceInformation.DeviceType == TrackingDeviceType.EyeTracker) 
                    && (_brandingManager.BrandingCodeName != TobiiPeltemex));
            }
        }
       
        private string DeviceTypeNameString
        {
            get
            {
                // Any device type other than Mouse maps to "et", not only an eye tracker.
                return _deviceInformation.DeviceType != TrackingDeviceType.Mouse
                    ? "et"
                    : "aware";
            }
        }
        private string EncodedBrandingCodeName
        {
            get
            {
                return Base64Encode(_brandingManager.BrandingCodeName);
            }
        }
       
        /// <summary>
        /// Builds a fixed router address whose query carries the Base64 code name as oem, the
        /// device type name as type and the given intent; the other parameters are constant.
        /// </summary>
        private string GetTrayMessageLink(string intent)
        {
            return $"https://gaming.example/router/?oem={EncodedBrandingCodeName}&step=1&v=a&src=internal&type={DeviceTypeNameString}&intent={intent}";
        }
        private string Base64Encode(string plainText)
        {
            // Converts the text to UTF-8 bytes and then to standard Base64. For example, "abc"
            // becomes "YWJj", and "ab" becomes "YWI=" with padding.
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }
        
    }
}
