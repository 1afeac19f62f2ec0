/*
 * Tray module that gives each TrayFeature's state and raises an event when availability changes.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.TrayFeatures
{
    public interface ITrayFeatureAvailabilityManager : ITrayModule
    {
        TrayFeatureState GetTrayFeatureState(TrayFeature feature);
        event EventHandler TrayFeatureAvailabilityChanged;
    }
}
