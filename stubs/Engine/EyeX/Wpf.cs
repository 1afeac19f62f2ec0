// Stand-in for the older eye-tracking engine WPF library (Tobii.EyeX.Wpf): the same gaze-aware
// attached properties and activation focus event as the newer one (Tobii.Interaction.Wpf), under
// the older names. The properties and the routed event are the newer library's.
namespace Tobii.EyeX.Wpf
{
    using System.Windows;
    using NewerBehaviors = Tobii.Interaction.Wpf.Behaviors;

    public class ActivationFocusChangedRoutedEventArgs : Tobii.Interaction.Wpf.ActivationFocusChangedRoutedEventArgs
    {
        public ActivationFocusChangedRoutedEventArgs(RoutedEvent routedEvent, bool hasActivationFocus, bool hasTentativeActivationFocus)
            : base(routedEvent, hasActivationFocus, hasTentativeActivationFocus)
        {
        }
    }

    public delegate void ActivationFocusChangedRoutedEventHandler(object sender, ActivationFocusChangedRoutedEventArgs e);

    public static class Behaviors
    {
        public static readonly DependencyProperty IsActivatableProperty = NewerBehaviors.IsActivatableProperty;

        public static readonly DependencyProperty IsTentativeFocusEnabledProperty = NewerBehaviors.IsTentativeFocusEnabledProperty;

        public static void AddActivationFocusChangedHandler(this UIElement element, ActivationFocusChangedRoutedEventHandler handler)
        {
            if (handler == null)
            {
                return;
            }

            NewerBehaviors.AddActivationFocusChangedHandler(element, (sender, e) =>
                handler(sender, new ActivationFocusChangedRoutedEventArgs(e.RoutedEvent, e.HasActivationFocus, e.HasTentativeActivationFocus)));
        }
    }
}
