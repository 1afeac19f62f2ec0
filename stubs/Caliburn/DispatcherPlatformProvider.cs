// Stand-in for the WPF platform provider of Caliburn.Micro's platform part (not served; only
// Caliburn.Micro.Core is). Runs Execute.OnUIThread/BeginOnUIThread/OnUIThreadAsync on the WPF
// Dispatcher, waits for a view's first Loaded/LayoutUpdated, and closes a screen's window for
// Screen.TryCloseAsync. BootstrapperBase sets it as PlatformProvider.Current when a WPF
// Application exists.
namespace Caliburn.Micro
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;

    internal class DispatcherPlatformProvider : IPlatformProvider
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherPlatformProvider(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public bool InDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());

        public bool PropertyChangeNotificationsOnUIThread => true;

        public void BeginOnUIThread(Action action)
        {
            _dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Always queued on the Dispatcher; the task completes when the returned task of the
        /// action has completed.
        /// </summary>
        public Task OnUIThreadAsync(Func<Task> action)
        {
            return _dispatcher.InvokeAsync(action).Task.Unwrap();
        }

        public void OnUIThread(Action action)
        {
            if (_dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                _dispatcher.Invoke(action);
            }
        }

        public object GetFirstNonGeneratedView(object view)
        {
            return view;
        }

        public void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            if (!(view is FrameworkElement element))
            {
                return;
            }

            if (element.IsLoaded)
            {
                handler(element);
                return;
            }

            RoutedEventHandler loaded = null;
            loaded = (sender, e) =>
            {
                element.Loaded -= loaded;
                handler(element);
            };
            element.Loaded += loaded;
        }

        public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            if (!(view is FrameworkElement element))
            {
                return;
            }

            EventHandler updated = null;
            updated = (sender, e) =>
            {
                element.LayoutUpdated -= updated;
                handler(element);
            };
            element.LayoutUpdated += updated;
        }

        /// <summary>
        /// Closes the window that holds the first attached view that has one.
        /// </summary>
        public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            return cancellationToken =>
            {
                foreach (var view in views)
                {
                    var window = view as Window ?? (view is DependencyObject element ? Window.GetWindow(element) : null);
                    if (window != null)
                    {
                        window.Close();
                        break;
                    }
                }

                return Task.CompletedTask;
            };
        }
    }
}
