/*
 * Exposes two attached properties, IsEnabled and Timeout, that let markup configure delayed
 * activation focus on a GazeActivatableButton. Each property's change callback casts the target to
 * that button type and pushes the new value into it. On any other element the value is stored but
 * has no effect.
 */
using System;
using System.Windows;
using Tobii.EyeX.Interaction.Tray.Controls;

namespace Tobii.EyeX.Interaction.Tray.Behaviors
{
    public static class DelayedActivationFocusBehavior
    {
        /// <summary>
        /// Default for Timeout, 100 milliseconds. WPF runs a change callback only when the
        /// effective value changes, so this default on its own is never forwarded to the button.
        /// </summary>
        private static readonly TimeSpan DefaultActivationFocusTimeout = new TimeSpan(0, 0, 0, 0, 100);

        public static readonly DependencyProperty IsEnabledProperty =
         DependencyProperty.RegisterAttached(
             "IsEnabled",
             typeof(bool),
             typeof(DelayedActivationFocusBehavior),
         new UIPropertyMetadata(false, OnIsEnabledChanged));

        public static readonly DependencyProperty TimeoutProperty =
            DependencyProperty.RegisterAttached(
                "Timeout",
                typeof(TimeSpan),
                typeof(DelayedActivationFocusBehavior),
                new UIPropertyMetadata(DefaultActivationFocusTimeout, OnTimeoutChanged));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        public static TimeSpan GetTimeout(DependencyObject obj)
        {
            return (TimeSpan)obj.GetValue(TimeoutProperty);
        }

        public static void SetTimeout(DependencyObject obj, TimeSpan value)
        {
            obj.SetValue(TimeoutProperty, value);
        }

        /// <summary>
        /// Copies the new IsEnabled value onto the button's IsDelayedActivationFocusEnabled
        /// property, so the button holds the state and this class keeps none.
        /// </summary>
        private static void OnIsEnabledChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var gazeControl = dependencyObject as GazeActivatableButton;
            if (gazeControl == null)
            {
                return;
            }

            gazeControl.IsDelayedActivationFocusEnabled = (bool)dependencyPropertyChangedEventArgs.NewValue;
        }

        /// <summary>
        /// Forwards the new Timeout to the button through its setter method, which is the only way
        /// the button receives a timeout from here.
        /// </summary>
        private static void OnTimeoutChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var gazeControl = dependencyObject as GazeActivatableButton;
            if (gazeControl == null)
            {
                return;
            }

            gazeControl.SetDelayedTentativeActivationFocusTimeout((TimeSpan)dependencyPropertyChangedEventArgs.NewValue);
        }
    }
}
