// Stand-in for the interaction platform's engine state observers
// (Tobii.EyeX.Interaction.Foundation.States and .States.Concrete): the observer interfaces the tray
// takes or implements, and engine-backed implementations of those it takes, each following the
// engine state at its path on the engine context (nothing is read until the engine state is set).
namespace Tobii.EyeX.Interaction.Foundation.States
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Tobii.Interaction;
    using Tobii.Interaction.Model;

    public interface IProfileNameStateObserver : IEngineStateObserver<string>
    {
    }

    public interface IProfilesStateObserver : IEngineStateObserver<List<string>>
    {
    }

    public interface IEyeTrackerIntegrationTypeStateObserver : IEngineStateObserver<string>
    {
    }

    public interface IEyeTrackerInfoGenerationObserver : IEngineStateObserver<string>
    {
    }

    public interface IGazeTrackingCapabilityEnabledObserver : IEngineStateObserver<bool>
    {
    }

    public interface IHasFixedDisplayAreaStateObserver : IEngineStateObserver<bool>
    {
    }

    public interface IEyeTrackingDeviceStatusObserver : IEngineStateObserver<Tobii.EyeX.Interaction.Core.EngineStates.EyeTrackingDeviceStatus>
    {
    }

    public interface IEyetrackingConfigurationStatusObserver : IEngineStateObserver<Tobii.EyeX.Interaction.Core.EngineStates.EyeTrackingConfigurationStatus>
    {
    }

    /// <summary>
    /// Whether the device is ready to start a firmware update; setting it asks the engine to start.
    /// </summary>
    public interface IStartFirmwareUpdateStateProvider : IEngineStateObserver<bool>
    {
        Task SetValue(bool value);
    }

    /// <summary>
    /// The keyboard binding (a shortcut string) that starts a guest calibration.
    /// </summary>
    public class GuestCalibrationBindingStateObserver : EngineStateObserver<string>
    {
        public GuestCalibrationBindingStateObserver(IContext context)
            : base(context, StatePaths.GuestCalibrationBinding)
        {
        }
    }

    /// <summary>
    /// The engine's eye tracker integration type names, and the test for a peripheral tracker.
    /// </summary>
    public static class EyetrackerIntegrationTypeStateExtensions
    {
        public const string EyetrackerIntegrationTypeUnknown = "Unknown";
        public const string EyetrackerIntegrationTypePeripheral = "Peripheral";
        public const string EyetrackerIntegrationTypeExternalDisplay = "ExternalDisplay";
        public const string EyetrackerIntegrationTypeInternalBase = "InternalBase";
        public const string EyetrackerIntegrationTypeInternalDisplay = "InternalDisplay";
        public const string EyetrackerIntegrationTypeHeadMounted = "HeadMounted";

        public static bool IsPeripheral(this string integrationType)
        {
            return string.Equals(integrationType, EyetrackerIntegrationTypePeripheral, StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace Tobii.EyeX.Interaction.Foundation.States.Concrete
{
    using System.Collections.Generic;
    using Tobii.EyeX.Interaction.Core.EngineStates;
    using Tobii.Interaction;
    using Tobii.Interaction.Model;

    public class ProfileNameStateObserver : EngineStateObserver<string>, IProfileNameStateObserver
    {
        public ProfileNameStateObserver(IContext context)
            : base(context, StatePaths.CurrentProfileName)
        {
        }
    }

    public class ProfilesStateObserver : EngineStateObserver<List<string>>, IProfilesStateObserver
    {
        public ProfilesStateObserver(IContext context)
            : base(context, StatePaths.Profiles)
        {
        }
    }

    public class EyeTrackerIntegrationTypeStateObserver : EngineStateObserver<string>, IEyeTrackerIntegrationTypeStateObserver
    {
        public EyeTrackerIntegrationTypeStateObserver(IContext context)
            : base(context, StatePaths.IntegrationType)
        {
        }
    }

    public class EyeTrackerInfoGenerationObserver : EngineStateObserver<string>, IEyeTrackerInfoGenerationObserver
    {
        public EyeTrackerInfoGenerationObserver(IContext context)
            : base(context, StatePaths.InfoGeneration)
        {
        }
    }

    public class GazeTrackingCapabilityEnabledObserver : EngineStateObserver<bool>, IGazeTrackingCapabilityEnabledObserver
    {
        public GazeTrackingCapabilityEnabledObserver(IContext context)
            : base(context, StatePaths.GazeTrackingCapabilityEnabled)
        {
        }
    }

    public class EyeTrackingDeviceStatusObserver : EngineStateObserver<EyeTrackingDeviceStatus>, IEyeTrackingDeviceStatusObserver
    {
        public EyeTrackingDeviceStatusObserver(IContext context)
            : base(context, StatePaths.DeviceStatus)
        {
        }
    }

    public class EyetrackingConfigurationStatusObserver : EngineStateObserver<EyeTrackingConfigurationStatus>, IEyetrackingConfigurationStatusObserver
    {
        public EyetrackingConfigurationStatusObserver(IContext context)
            : base(context, StatePaths.ConfigurationStatus)
        {
        }
    }

    public class StartFirmwareUpdateStateProvider : ExtendedEngineStateObserver<bool>, IStartFirmwareUpdateStateProvider
    {
        public StartFirmwareUpdateStateProvider(IContext context)
            : base(context, StatePaths.StartFirmwareUpdate)
        {
        }
    }
}
