/*
 * Holds two tray feature sets side by side, the available and the enabled ones, both replaceable
 * after construction.
 */
namespace Tobii.EyeX.Interaction.Tray.TrayFeatures
{
    internal class RequiredFeatureSet
    {
        public TrayFeatureSet AvailableFeatures { get; set; }
        public TrayFeatureSet EnabledFeatures { get; set; }

        public RequiredFeatureSet(TrayFeatureSet available, TrayFeatureSet enabled)
        {
            AvailableFeatures = available;
            EnabledFeatures = enabled;
        }
    }
}
