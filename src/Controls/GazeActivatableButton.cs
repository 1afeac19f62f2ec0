/*
 * A WPF button that turns gaze focus from the eye-tracking behaviors into two states and reports
 * their changes as bubbling routed events. The constructor makes the button activatable with
 * tentative focus and follows IsEnabled. Nothing is tracked until IsDelayedActivationFocusEnabled
 * is true while the button is enabled. That creates the leave timer and subscribes
 * UpdateDelayedActivationFocus to activation-focus changes. The handler copies activation focus
 * straight through, but delays tentative focus: an optional start timer delays gaining
 * HasDelayedActivationFocus, and the leave timer delays losing it. The handler and both timer
 * ticks share one lock and one pair of timers.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Tobii.EyeX.Interaction.Tray.Behaviors;
using Tobii.EyeX.Interaction.Tray.Timers;
using Tobii.Interaction.Wpf;

namespace Tobii.EyeX.Interaction.Tray.Controls
{
    public class GazeActivatableButton : Button
    {
        #region DependencyProperties

        /// <summary>
        /// Identifies the HasDelayedActivationFocus dependency property.
        /// </summary>
        public static readonly DependencyProperty HasDelayedActivationFocusProperty =
            DependencyProperty.Register("HasDelayedActivationFocus", typeof(bool), typeof(GazeActivatableButton));

        /// <summary>
        /// Identifies the GazeMargin dependency property.
        /// </summary>
        public static readonly DependencyProperty GazeMarginProperty =
            DependencyProperty.Register("GazeMargin", typeof(Thickness), typeof(GazeActivatableButton));

        /// <summary>
        /// Identifies the DelayedActivationFocusEnter routed event.
        /// </summary>
        public static readonly RoutedEvent DelayedActivationFocusEnterEvent =
            EventManager.RegisterRoutedEvent("DelayedActivationFocusEnter", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GazeActivatableButton));

        /// <summary>
        /// Occurs when an element receives it's delayed focus as a result of the effect of gaze.
        /// </summary>
        public event RoutedEventHandler DelayedActivationFocusEnter
        {
            add { AddHandler(DelayedActivationFocusEnterEvent, value); }
            remove { RemoveHandler(DelayedActivationFocusEnterEvent, value); }
        }

        /// <summary>
        /// Each Raise helper builds a fresh RoutedEventArgs for its event. The events bubble, so
        /// ancestors can listen with AddHandler.
        /// </summary>
        private void RaiseDelayedActivationFocusEnterEvent()
        {
            var e = new RoutedEventArgs(DelayedActivationFocusEnterEvent);
            RaiseEvent(e);
        }


        /// <summary>
        /// Identifies the DelayedActivationFocusLeave routed event.
        /// </summary>
        public static readonly RoutedEvent DelayedActivationFocusLeaveEvent =
            EventManager.RegisterRoutedEvent("DelayedActivationFocusLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GazeActivatableButton));

        /// <summary>
        /// Occurs when an element loses it's delayed focus together with the effect of gaze.
        /// </summary>
        public event RoutedEventHandler DelayedActivationFocusLeave
        {
            add { AddHandler(DelayedActivationFocusLeaveEvent, value); }
            remove { RemoveHandler(DelayedActivationFocusLeaveEvent, value); }
        }

        private void RaiseDelayedActivationFocusLeaveEvent()
        {
            var e = new RoutedEventArgs(DelayedActivationFocusLeaveEvent);
            RaiseEvent(e);
        }

        public static readonly RoutedEvent ActivationFocusEnterEvent = EventManager.RegisterRoutedEvent("ActivationFocusEnter", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GazeActivatableButton));

        /// <summary>
        /// Occurs when an element receives activation focus.
        /// </summary>
        public event RoutedEventHandler ActivationFocusEnter
        {
            add { AddHandler(ActivationFocusEnterEvent, value); }
            remove { RemoveHandler(ActivationFocusEnterEvent, value); }
        }

        private void RaiseActivationFocusEnterEvent()
        {
            var e = new RoutedEventArgs(ActivationFocusEnterEvent);
            RaiseEvent(e);
        }

        public static readonly RoutedEvent ActivationFocusLeaveEvent = EventManager.RegisterRoutedEvent("ActivationFocusLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GazeActivatableButton));

        /// <summary>
        /// Occurs when an element loses activation focus.
        /// </summary>
        public event RoutedEventHandler ActivationFocusLeave
        {
            add { AddHandler(ActivationFocusLeaveEvent, value); }
            remove { RemoveHandler(ActivationFocusLeaveEvent, value); }
        }

        private void RaiseActivationFocusLeaveEvent()
        {
            var e = new RoutedEventArgs(ActivationFocusLeaveEvent);
            RaiseEvent(e);
        }

        /// <summary>
        /// Only this CLR setter raises the enter or leave event, and it raises one on every
        /// assignment, even an unchanged value. Setting the dependency property through SetValue or
        /// a binding raises neither. For example, enabling tracking while tentative focus is
        /// already false still raises DelayedActivationFocusLeave.
        /// </summary>
        public bool HasDelayedActivationFocus
        {
            get { return (bool) GetValue(HasDelayedActivationFocusProperty); }
            set
            {
                SetValue(HasDelayedActivationFocusProperty, value);
                if (value)
                {
                    RaiseDelayedActivationFocusEnterEvent();
                }
                else
                {
                    RaiseDelayedActivationFocusLeaveEvent();
                }
            }
        }

        private bool _hasActivationFocus;

        /// <summary>
        /// Private mirror of the framework's activation focus. Unlike HasDelayedActivationFocus, it
        /// ignores assignments of the current value, so its enter and leave events fire only on
        /// real transitions.
        /// </summary>
        private bool HasActivationFocus
        {
            get { return _hasActivationFocus;  }
            set
            {
                if (_hasActivationFocus == value)
                {
                    return;
                }
                _hasActivationFocus = value;
                if (value)
                {
                    RaiseActivationFocusEnterEvent();
                }
                else
                {
                    RaiseActivationFocusLeaveEvent();
                }
            }
        }

        public Thickness GazeMargin
        {
            get { return (Thickness)GetValue(GazeMarginProperty); }
            set { SetValue(GazeMarginProperty, value); }
        }

        #endregion

        /// <summary>
        /// In design mode the constructor returns early, leaving the gaze behaviors off and
        /// IsEnabledChanged unobserved.
        /// </summary>
        public GazeActivatableButton()
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            SetValue(Tobii.Interaction.Wpf.Behaviors.IsTentativeFocusEnabledProperty, true);
            SetValue(Tobii.Interaction.Wpf.Behaviors.IsActivatableProperty, true);
            IsEnabledChanged += OnIsEnabledChanged;
        }

        /// <summary>
        /// Changes the leave delay only once the leave timer exists, that is after tracking was
        /// first switched on for an enabled button. Earlier calls have no effect, and the timer
        /// then takes its interval from DelayedActivationFocusBehavior.TimeoutProperty.
        /// </summary>
        public void SetDelayedTentativeActivationFocusTimeout(TimeSpan timeout)
        {
            if (_delayedActivationFocusTimer != null)
            {
                _delayedActivationFocusTimer.Interval = timeout;
            }
        }

        /// <summary>
        /// Creates the start timer on the first call and hooks its Tick once; later calls only
        /// change the interval. Without any call, the start timer stays null and tentative focus
        /// grants delayed focus at once.
        /// </summary>
        public void SetStartActivationFocusTimeout(TimeSpan timeout)
        {
            if (_startTimer == null)
            {
                _startTimer = new DispatcherTimer();
                _startTimer.Tick += StartTimerOnTick;
            }
            _startTimer.Interval = timeout;
        }

        /// <summary>
        /// Optional enter delay; null means no delay.
        /// </summary>
        private DispatcherTimer _startTimer;
        /// <summary>
        /// Leave delay, created by UpdateDelayedActivationFocusEnabled and null until then.
        /// </summary>
        private DispatcherTimer _delayedActivationFocusTimer;
        /// <summary>
        /// Requested state only; tracking also needs IsEnabled.
        /// </summary>
        private bool _delayedActivationFocusEnabled;

        /// <summary>
        /// Assigning the current value is ignored; a real change re-evaluates tracking immediately.
        /// </summary>
        public bool IsDelayedActivationFocusEnabled
        {
            get { return _delayedActivationFocusEnabled; }
            set
            {
                if (value == _delayedActivationFocusEnabled)
                {
                    return;
                }
                _delayedActivationFocusEnabled = value;
                UpdateDelayedActivationFocusEnabled();
            }
        }

        /// <summary>
        /// Reconciles tracking with both the requested flag and IsEnabled, so it runs from the
        /// setter and from OnIsEnabledChanged. When both are true it wires the timers and the focus
        /// handler and seeds the state from current focus. Otherwise it stops and unhooks
        /// everything and clears both flags.
        /// </summary>
        private void UpdateDelayedActivationFocusEnabled()
        {
            if (_delayedActivationFocusEnabled && IsEnabled)
            {
                if (_delayedActivationFocusTimer == null)
                {
                    // The attached timeout is read once, at creation. Later, only
                    // SetDelayedTentativeActivationFocusTimeout changes the interval.
                    _delayedActivationFocusTimer = new DispatcherTimer
                    {
                        Interval = (TimeSpan)GetValue(DelayedActivationFocusBehavior.TimeoutProperty)
                    };
                }
                _delayedActivationFocusTimer.Tick += DelayedActivationFocusTimerOnTick;
                if (_startTimer != null)
                {
                    // SetStartActivationFocusTimeout may have added it already.
                    _startTimer.Tick -= StartTimerOnTick;
                    _startTimer.Tick += StartTimerOnTick;
                }
                // Seeds delayed focus from the current tentative focus without any delay, so a
                // button enabled while already gazed at starts focused.
                HasDelayedActivationFocus = this.GetHasTentativeActivationFocus();
                HasActivationFocus = HasActivationFocus;
               
                // From here, gaze changes reach UpdateDelayedActivationFocus. That handler uses
                // _delayedActivationFocusTimer without a null check, which holds because the timer
                // is created above before the handler is added.
                this.AddActivationFocusChangedHandler(UpdateDelayedActivationFocus);
            }
            else
            {
                // Timers are stopped and unhooked and the handler removed before the flags are
                // cleared, so nothing re-sets them afterwards.
                if (_delayedActivationFocusTimer != null)
                {
                    _delayedActivationFocusTimer.StopTimer();
                    _delayedActivationFocusTimer.Tick -= DelayedActivationFocusTimerOnTick;
                }
                if (_startTimer != null)
                {
                    _startTimer.StopTimer();
                    _startTimer.Tick -= StartTimerOnTick;
                }
                this.RemoveActivationFocusChangedHandler(UpdateDelayedActivationFocus);
                HasDelayedActivationFocus = false;
                HasActivationFocus = false;
            }
        }

        /// <summary>
        /// Serializes the focus handler with both timer ticks, which all read and write the flags
        /// and timers.
        /// </summary>
        private readonly object _lock = new object(); 

        /// <summary>
        /// One-shot enter delay: when it elapses, delayed focus is granted and the timer stops so
        /// it does not tick again.
        /// </summary>
        private void StartTimerOnTick(object sender, EventArgs eventArgs)
        {
            lock (_lock)
            {
                HasDelayedActivationFocus = true;
                _startTimer.StopTimer();
            }   
        }

        /// <summary>
        /// Both timers are stopped first, cancelling any pending enter or leave so only the latest
        /// change counts. Example with a 300 ms start timeout: gaze arrives, tentative is true and
        /// delayed is false, so the start timer runs. If gaze leaves after 200 ms, the next call
        /// stops it, finds delayed (false) equal to tentative (false) and returns, raising no
        /// event.
        /// </summary>
        private void UpdateDelayedActivationFocus(object sender, ActivationFocusChangedRoutedEventArgs args)
        {
            lock (_lock)
            {
                _delayedActivationFocusTimer.StopTimer();
                if (_startTimer != null)
                {
                    _startTimer.StopTimer();
                }
                // Activation focus is copied through undelayed, before the tentative comparison.
                HasActivationFocus = args.HasActivationFocus;
                // Nothing to schedule when the flags already match. This also covers gaze
                // returning during the leave delay, where stopping the timer above cancels the
                // pending leave.
                if (HasDelayedActivationFocus == args.HasTentativeActivationFocus)
                {
                    return;
                }
                // Losing tentative focus does not clear delayed focus at once; the leave timer's
                // tick does.
                if (!args.HasTentativeActivationFocus)
                {
                    _delayedActivationFocusTimer.StartTimer();
                }
                else
                {
                    if (_startTimer != null)
                    {
                        _startTimer.StartTimer();
                    }
                    else
                    {
                        // Without a start timer, delayed focus is gained immediately.
                        HasDelayedActivationFocus = true;
                    }
                }
            }
        }

        /// <summary>
        /// One-shot leave delay: clears delayed focus, raising DelayedActivationFocusLeave, and
        /// stops itself.
        /// </summary>
        private void DelayedActivationFocusTimerOnTick(object sender, EventArgs eventArgs)
        {
            lock (_lock)
            {
                HasDelayedActivationFocus = false;
                _delayedActivationFocusTimer.StopTimer();
            }
        }

        /// <summary>
        /// Disabling the button tears tracking down as if it had been switched off. Re-enabling
        /// restores it while IsDelayedActivationFocusEnabled is still true.
        /// </summary>
        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            UpdateDelayedActivationFocusEnabled();
        }

        public static readonly DependencyProperty IsExpandableProperty =
            DependencyProperty.Register("IsExpandable", typeof (bool), typeof (GazeActivatableButton));

        public bool IsExpandable
        {
            get { return (bool) GetValue(IsExpandableProperty); }
            set { SetValue(IsExpandableProperty, value); }
        }

        public static readonly DependencyProperty ExpandedProperty =
            DependencyProperty.Register("Expanded", typeof (bool), typeof (GazeActivatableButton));

        public bool Expanded
        {
            get { return (bool) GetValue(ExpandedProperty); }
            set { SetValue(ExpandedProperty, value); }
        }
    }
}
