/*
 * A feature is not available, available but disabled, or enabled; NotAvailable is the default.
 */
namespace Tobii.EyeX.Interaction.Tray.TrayFeatures
{
    public enum TrayFeatureState
    {
        NotAvailable,
        Disabled,
        Enabled,
    }
}
