/*
 * Turns GetTrayFeatureState into two yes-or-no checks. Visible means any state except
 * NotAvailable, so a Disabled feature still counts as visible; enabled means exactly Enabled.
 */
namespace Tobii.EyeX.Interaction.Tray.TrayFeatures
{
	public static class TrayFeatureUtils
	{
		public static bool TrayFeatureIsVisible(TrayFeature trayFeature,ITrayFeatureAvailabilityManager trayFeatureAvailabilityManager)
		{
			return trayFeatureAvailabilityManager.GetTrayFeatureState(trayFeature) != TrayFeatureState.NotAvailable;
		}

		public static bool TrayFeatureIsEnabled(TrayFeature trayFeature, ITrayFeatureAvailabilityManager trayFeatureAvailabilityManager)
		{
			return trayFeatureAvailabilityManager.GetTrayFeatureState(trayFeature) == TrayFeatureState.Enabled;
		}
	}
}
