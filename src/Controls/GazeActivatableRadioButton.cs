/*
 * Adds a boolean IsChecked dependency property to a gaze-activatable button, so styles and
 * bindings can show and set a checked state.
 */
using System.Windows;

namespace Tobii.EyeX.Interaction.Tray.Controls
{
    public class GazeActivatableRadioButton : GazeActivatableButton
    {
        /// <summary>
        /// Registered without metadata, so the default is false and a change runs no callback.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked",
            typeof (bool), typeof (GazeActivatableRadioButton));

        public bool IsChecked
        {
            get
            {
                return (bool) GetValue(IsCheckedProperty);
            }
            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }
    }
}
