/*
 * A text box that takes part in gaze interaction: it turns on tentative focus and activation for
 * itself, and takes keyboard focus whenever it gains activation focus.
 */
using System.Windows;
using System.Windows.Controls;
using Tobii.EyeX.Wpf;

namespace Tobii.EyeX.Interaction.Tray.Controls
{
    using Behaviors = Tobii.EyeX.Wpf.Behaviors;

    public class GazeActivatableTextBox : TextBox
    {
        public GazeActivatableTextBox()
        {
            this.SetValue(Behaviors.IsTentativeFocusEnabledProperty, true);
            this.SetValue(Behaviors.IsActivatableProperty, true);
            Behaviors.AddActivationFocusChangedHandler(this, OnActivationFocusChanged);
        }

        private void OnActivationFocusChanged(object sender, ActivationFocusChangedRoutedEventArgs activationFocusChangedRoutedEventArgs)
        {
            // Only gaining activation focus acts; losing it leaves keyboard focus where it is.
            if (activationFocusChangedRoutedEventArgs.HasActivationFocus)
            {
                this.Focus();
            }
        }
    }
}
