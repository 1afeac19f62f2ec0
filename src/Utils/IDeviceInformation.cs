/*
 * Describes the connected device as a tray module: its DeviceType, the IsEyeXLiteConnected flag,
 * and an event that carries the new DeviceType when it changes.
 */
using System;
using Tobii.Common.Logging;
using Tobii.EyeX.Client;
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Tray.Foundation;
using Tobii.EyeX.Model;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    /// <summary>
    /// Presence is first, so it is the default DeviceType.
    /// </summary>
    public enum DeviceType
    {
        Presence, 
        Gaze
    }

    public interface IDeviceInformation : ITrayModule
    {
        DeviceType DeviceType { get; }
        bool IsEyeXLiteConnected { get; }

        event EventHandler<DeviceType> DeviceTypeChanged;
    }
}
