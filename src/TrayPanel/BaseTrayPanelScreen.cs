/*
 * Serves as the base for tray panel view models shown in WPF windows, keeping a tree of child
 * screens in SubViewModels. Run, Halt, hit testing and the top-most lookup all recurse through
 * that tree. When gaze enters a window, it is brought to the foreground and Return/Space start
 * being watched. Key down sends ActivationModeOn to the context; key up sends Activate and then
 * ActivationModeOff. Losing gaze also ends activation mode. Visibility changes of the attached
 * window are re-raised as VisibilityChanged, and Dispose runs DisposeManagedResources at most
 * once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Tray.Foundation;
using Tobii.EyeX.Interaction.Tray.Utils;
using Tobii.Common.Logging;
using Tobii.Common.Mathematics;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;
using Tobii.Interaction.Wpf;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace Tobii.EyeX.Interaction.Tray.TrayPanel
{
    public abstract class BaseTrayPanelScreen : Screen, IDisposable
    {
        /// <summary>
        /// Child screens. Lifecycle calls and hit tests walk this list in order.
        /// </summary>
        protected List<BaseTrayPanelScreen> SubViewModels = new List<BaseTrayPanelScreen>();
        private bool _busy;
        private readonly IContext _context;
        private readonly IWindowForegrounder _windowForegrounder;
        private ICommand _gazeEnterLeaveCommand;
        /// <summary>
        /// Holds 0 or 1 and is changed only through Interlocked, so concurrent Dispose calls cannot
        /// both pass.
        /// </summary>
        private int _isDisposed;
        /// <summary>
        /// Records whether ActivationModeOn was sent without a matching Off, so On and Off always
        /// go out in pairs. It is read and written only under _activationModeOnLock.
        /// </summary>
        private bool _activationModeOn;
        private readonly object _activationModeOnLock = new object();
        private bool _canDismissSubViewOnClick = true;
        /// <summary>
        /// Set only while gaze is on the window. Both key handlers ignore every key while it is
        /// false.
        /// </summary>
        private bool _hookKeys;

        protected BaseTrayPanelScreen(IContext context, IWindowForegrounder windowForegrounder)
        {
            _context = context;
            _windowForegrounder = windowForegrounder;
            // The window exists only after the view is attached, so visibility hooking has to wait
            // for this event.
            ViewAttached += OnViewAttached;
        }

        /// <summary>
        /// Yields null if the view is not a Window, if it has no owner window, or if the owner's
        /// DataContext is not a BaseTrayPanelScreen.
        /// </summary>
        public BaseTrayPanelScreen Owner
        {
            get
            {
                var view = GetView() as Window;
                var owner = view?.Owner;
                return owner?.DataContext as BaseTrayPanelScreen;
            }
        }

        public bool CanDismissSubViewOnClick
        {
            get { return _canDismissSubViewOnClick; }
            set
            {
                if (value == _canDismissSubViewOnClick) return;
                _canDismissSubViewOnClick = value;
                NotifyOfPropertyChange("CanDismissSubViewOnClick");
            }
        }

        public abstract double WindowHeight { get; }
        public abstract double WindowWidth { get; }

        public virtual ICommand PopupDismiss { get { return null; } }

        public virtual void Run()
        {
            foreach (var viewModel in SubViewModels)
            {
                viewModel.Run();
            }
        }

        public virtual void Halt()
        {
            foreach (var viewModel in SubViewModels)
            {
                viewModel.Halt();
            }
            // After Halt, later view attachments no longer hook window visibility.
            ViewAttached -= OnViewAttached;
        }

        public event EventHandler<bool> VisibilityChanged;

        private void OnViewAttached(object sender, ViewAttachedEventArgs viewAttachedEventArgs)
        {
            var view = GetView() as Window;
            if (view != null)
            {
                // Removing the handler before adding it keeps a single subscription even when the
                // same window is attached more than once.
                view.IsVisibleChanged -= WindowOnIsVisibleChanged;
                view.IsVisibleChanged += WindowOnIsVisibleChanged;
            }
        }

        public void SetAsForegroundWindow()
        {
            var win = GetView() as Window;
            // Hidden windows, and views that are not Windows, are neither focused nor
            // foregrounded.
            if (win?.IsVisible != true) return;

            win.Focus();
            _windowForegrounder.ForegroundWindow(win);
        }

        public ICommand GazeEnterLeaveCommand
        {
            get
            {
                // Created on first access and cached, so bindings always receive the same command
                // instance.
                return _gazeEnterLeaveCommand ?? (_gazeEnterLeaveCommand = new ActionCommand<HasGazeChangedArgs>(args =>
                {
                    if (args.HasGaze)
                    {
                        SetAsForegroundWindow();
                        _hookKeys = true;
                    }
                    else
                    {
                        // Key hooking stops before activation mode is switched off. If gaze leaves
                        // while Return or Space is held, activation mode still ends.
                        _hookKeys = false;
                        SendActivationModeOffCommand();
                    }
                }));
            }
        }

        /// <summary>
        /// Searches depth first, and the first child in list order whose subtree has a visible
        /// window wins, so deeper screens take precedence over their parents. For example, a
        /// visible parent with a hidden child that has a visible grandchild yields the grandchild.
        /// This screen is returned only when no descendant is visible and its own window is
        /// visible.
        /// </summary>
        public BaseTrayPanelScreen GetTopMostVisibleSubView()
        {
            // Back propagate to first child to get up front element
            if (SubViewModels != null)
            {
                foreach (var viewModel in SubViewModels)
                {
                    var topMostVisible = viewModel.GetTopMostVisibleSubView();
                    if (topMostVisible != null)
                    {
                        return topMostVisible;
                    }
                }
            }

            var window = GetView() as Window;
            if (window?.IsVisible != true)
            {
                return null;
            }
            return this;
        }

        public bool Busy
        {
            get { return _busy; }
            set
            {
                if (value == _busy) return;
                _busy = value;
                NotifyOfPropertyChange("Busy");
                // Refresh raises change notifications for every property, so bindings that depend
                // on Busy also update.
                Refresh();
            }
        }

        public bool IsHit(Vector2 point)
        {
            var window = GetView() as Window;
            if (window?.IsVisible != true)
            {
                return false;
            }
            var topLeft = window.PointToScreen(new Point(0, 0));
            // PointToScreen converts the device-independent width and height to screen pixels, so
            // the test compares pixels against pixels.
            var bottomRight = window.PointToScreen(new Point(WindowWidth, WindowHeight));

            // The comparisons are strict, so the border counts as a miss. For example, a window at
            // screen (100,200) of 300x400 pixels is hit only when 100<x<400 and 200<y<600.
            // Children are checked only when this window is visible, because a hidden window
            // returns false earlier.
            if (point.Y > topLeft.Y && point.Y < bottomRight.Y && point.X > topLeft.X && point.X < bottomRight.X)
            {
                return true;
            }

            foreach (var viewModel in SubViewModels)
            {
                if (viewModel.IsHit(point))
                {
                    return true;
                }
            }
            return false;            
        }

        public virtual void Hide()
        {
            var window = GetView() as Window;
            if (window?.IsVisible == true)
            {
                window.Hide();
            }
        }

        private void WindowOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // NewValue is the boxed IsVisible value of the window.
            VisibilityChanged.Raise(this, (bool) dependencyPropertyChangedEventArgs.NewValue);            
        }

        public virtual void PreviewKeyDown(KeyEventArgs e)
        {
            if (_hookKeys == false)
                return;

            // Auto-repeat events are dropped, so holding a key sends nothing further.
            if (e.IsRepeat)
            {
                return;
            }
            var pressedKey = e.Key;
            switch (pressedKey)
            {
                case Key.Return:
                case Key.Space:
                    // We need to mark the key event as Handled to avoid endless beeping in WPF bug/solution. 
                    e.Handled = true;
                    SendActivationModeOnCommand();
                    break;
            }
        }

        public virtual void KeyUp(KeyEventArgs e)
        {
            if (_hookKeys == false)
                return;

            if (e.IsRepeat)
            {
                return;
            }

            var pressedKey = e.Key;
            switch (pressedKey)
            {
                case Key.Return:
                case Key.Space:
                    // We need to mark the key event as Handled to avoid endless beeping in WPF bug/solution. 
                    e.Handled = true;
                    // Activate goes out on every key release while hooked, even if On was never
                    // sent. ActivationModeOff follows and is sent only if On is still active.
                    SendActivateCommand();
                    SendActivationModeOffCommand();
                    break;
            }
        }

        private void SendActivationModeOffCommand()
        {
            lock (_activationModeOnLock)
            {
                if (!_activationModeOn) return;
                // ExecuteAsync is not awaited, so the flag flips right after dispatch without
                // waiting for the command to finish.
                _context.CreateActionCommand(ActionType.ActivationModeOff)
                    .ExecuteAsync();
                _activationModeOn = false;
            }
        }

        private void SendActivationModeOnCommand()
        {
            lock (_activationModeOnLock)
            {
                if (_activationModeOn) return;
                _context.CreateActionCommand(ActionType.ActivationModeOn)
                    .ExecuteAsync();
                _activationModeOn = true;
            }
        }

        private void SendActivateCommand()
        {
            _context.CreateActionCommand(ActionType.Activate)
                .ExecuteAsync();
        }

        public bool IsDisposed
        {
            get { return _isDisposed == 1; }
        }

        public void Dispose()
        {
            // The exchange succeeds only when the value is 0, so only the first call reaches
            // DisposeManagedResources.
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 1)
                return;

            DisposeManagedResources();
        }

        /// <summary>
        /// Override point for subclasses, called at most once per instance.
        /// </summary>
        protected virtual void DisposeManagedResources()
        {
            
        }

    }
}
