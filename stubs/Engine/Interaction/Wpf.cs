// Stand-in for the eye-tracking engine's WPF library (Tobii.Interaction.Wpf): the gaze-aware
// attached properties and the activation focus routed event. Plain: the properties are stored on
// the element; nothing feeds gaze here, so the routed event is never raised.
namespace Tobii.Interaction.Wpf
{
    using System;
    using System.Windows;

    public class ActivationFocusChangedRoutedEventArgs : RoutedEventArgs
    {
        public ActivationFocusChangedRoutedEventArgs(RoutedEvent routedEvent, bool hasActivationFocus, bool hasTentativeActivationFocus)
            : base(routedEvent)
        {
            HasActivationFocus = hasActivationFocus;
            HasTentativeActivationFocus = hasTentativeActivationFocus;
        }

        public bool HasActivationFocus { get; private set; }

        public bool HasTentativeActivationFocus { get; private set; }
    }

    public delegate void ActivationFocusChangedRoutedEventHandler(object sender, ActivationFocusChangedRoutedEventArgs e);

    /// <summary>
    /// Event argument of a gaze enter/leave command.
    /// </summary>
    public class HasGazeChangedArgs : EventArgs
    {
        public HasGazeChangedArgs(bool hasGaze)
        {
            HasGaze = hasGaze;
        }

        public bool HasGaze { get; private set; }
    }

    public static class Behaviors
    {
        public static readonly DependencyProperty IsActivatableProperty =
            DependencyProperty.RegisterAttached("IsActivatable", typeof(bool), typeof(Behaviors), new PropertyMetadata(false));

        public static readonly DependencyProperty IsTentativeFocusEnabledProperty =
            DependencyProperty.RegisterAttached("IsTentativeFocusEnabled", typeof(bool), typeof(Behaviors), new PropertyMetadata(false));

        private static readonly DependencyProperty HasTentativeActivationFocusProperty =
            DependencyProperty.RegisterAttached("HasTentativeActivationFocus", typeof(bool), typeof(Behaviors), new PropertyMetadata(false));

        private static readonly RoutedEvent ActivationFocusChangedEvent =
            EventManager.RegisterRoutedEvent("ActivationFocusChanged", RoutingStrategy.Bubble,
                typeof(ActivationFocusChangedRoutedEventHandler), typeof(Behaviors));

        /// <summary>
        /// The property behind this getter is private and nothing in this stub sets it, so the
        /// getter always gives false; in the engine's library it follows the tentative activation
        /// focus that gaze gives an element.
        /// </summary>
        public static bool GetHasTentativeActivationFocus(this UIElement element)
        {
            return (bool)element.GetValue(HasTentativeActivationFocusProperty);
        }

        public static void AddActivationFocusChangedHandler(this UIElement element, ActivationFocusChangedRoutedEventHandler handler)
        {
            element.AddHandler(ActivationFocusChangedEvent, handler);
        }

        public static void RemoveActivationFocusChangedHandler(this UIElement element, ActivationFocusChangedRoutedEventHandler handler)
        {
            element.RemoveHandler(ActivationFocusChangedEvent, handler);
        }
    }
}
