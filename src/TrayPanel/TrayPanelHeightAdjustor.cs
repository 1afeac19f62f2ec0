/*
 * Keeps the tray panel height in step with which optional features are visible. Each availability
 * change from the feature manager recomputes the height as the base size plus one item height for
 * each visible feature among setup display and gaze trace. The private Height setter raises
 * TrayPanelHeightChanged only when the value actually differs.
 */
using System;
using Tobii.EyeX.Interaction.Tray.TrayFeatures;

namespace Tobii.EyeX.Interaction.Tray.TrayPanel
{
    public class TrayPanelHeightAdjustor : ITrayPanelHeightAdjustor
    {
        private readonly ITrayFeatureAvailabilityManager _trayFeatureAvailabilityManager;
        /// <summary>
        /// Starts at the base panel size and follows each availability change.
        /// </summary>
        private double _height = DefaultTrayPanelSize;
        public event EventHandler TrayPanelHeightChanged;
        private const int DefaultTrayPanelSize = 557;
        private const int SingleItemHeight = 90;

        public TrayPanelHeightAdjustor(ITrayFeatureAvailabilityManager trayFeatureAvailabilityManager)
        {
            _trayFeatureAvailabilityManager = trayFeatureAvailabilityManager;
            // Height is recomputed only from this event, so until the first change arrives it
            // stays at 557 even if features are already visible.
            _trayFeatureAvailabilityManager.TrayFeatureAvailabilityChanged +=
                TrayFeatureAvailabilityManagerOnTrayFeatureAvailabilityChanged;
        }

        
        public double Height
        {
            get
            {
                return _height;
            }
            private set
            {
                // An unchanged height is dropped here, so availability changes that leave the
                // height the same raise no event.
                if (Math.Abs(_height - value) < double.Epsilon)
                {
                    return;
                }
                    
                _height = value;
                // Listeners get null event args and must read Height themselves.
                TrayPanelHeightChanged?.Invoke(this, null);
            }
        }

        private void TrayFeatureAvailabilityManagerOnTrayFeatureAvailabilityChanged(object sender, EventArgs eventArgs)
        {
            Height = GetTrayPanelHeight();
        }
        
        /// <summary>
        /// Example: both features visible gives 557 + 90 + 90 = 737, one visible gives 647, and
        /// none gives 557.
        /// </summary>
        private double GetTrayPanelHeight()
        {
            var height = DefaultTrayPanelSize;

            if (TrayFeatureUtils.TrayFeatureIsVisible(TrayFeature.SetupDisplay, _trayFeatureAvailabilityManager))
            {
                height += SingleItemHeight;
            }

            if (TrayFeatureUtils.TrayFeatureIsVisible(TrayFeature.GazeTrace, _trayFeatureAvailabilityManager))
            {
                height += SingleItemHeight;
            }
            return height;
        }

    }
}
