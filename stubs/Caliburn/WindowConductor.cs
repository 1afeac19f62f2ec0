// Stand-in for the window conductor of Caliburn.Micro's platform part (not served, only
// Caliburn.Micro.Core is): ties a window shown by WindowManager to its screen. The screen is
// activated when shown; a close asks IGuardClose first; a closed window deactivates the screen
// with close; a screen deactivated with close closes its window.
namespace Caliburn.Micro
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    internal class WindowConductor
    {
        private static readonly ConditionalWeakTable<Window, WindowConductor> Conductors = new ConditionalWeakTable<Window, WindowConductor>();

        private readonly object _model;
        private readonly Window _window;
        private bool _closeApproved;
        private bool _closed;
        private bool _closingFromModel;

        private WindowConductor(object model, Window window)
        {
            _model = model;
            _window = window;
        }

        /// <summary>
        /// Ties window to model once (a reused window keeps its conductor while it shows the same
        /// model) and activates the model.
        /// </summary>
        public static void Attach(object model, Window window)
        {
            if (!Conductors.TryGetValue(window, out var conductor) || conductor._model != model || conductor._closed)
            {
                conductor?.Detach();
                Conductors.Remove(window);
                conductor = new WindowConductor(model, window);
                conductor.Hook();
                Conductors.Add(window, conductor);
            }

            if (model is IActivate activate)
            {
                activate.ActivateAsync();
            }
        }

        private void Hook()
        {
            _window.Closing += OnClosing;
            _window.Closed += OnClosed;
            if (_model is IDeactivate deactivate)
            {
                deactivate.Deactivated += OnModelDeactivated;
            }
        }

        private void Detach()
        {
            _window.Closing -= OnClosing;
            _window.Closed -= OnClosed;
            if (_model is IDeactivate deactivate)
            {
                deactivate.Deactivated -= OnModelDeactivated;
            }
        }

        private async void OnClosing(object sender, CancelEventArgs e)
        {
            if (e.Cancel || _closingFromModel || !(_model is IGuardClose guard))
            {
                return;
            }

            if (_closeApproved)
            {
                _closeApproved = false;
                return;
            }

            // The close waits for the guard; a window cannot be closed again from inside Closing.
            e.Cancel = true;
            await Task.Yield();
            if (_closed || !await guard.CanCloseAsync(CancellationToken.None))
            {
                return;
            }

            _closeApproved = true;
            _window.Close();
        }

        private async void OnClosed(object sender, System.EventArgs e)
        {
            _closed = true;
            Detach();
            if (!_closingFromModel && _model is IDeactivate deactivate)
            {
                await deactivate.DeactivateAsync(true);
            }
        }

        private Task OnModelDeactivated(object sender, DeactivationEventArgs e)
        {
            if (e.WasClosed && !_closed)
            {
                _closingFromModel = true;
                _window.Close();
                _closingFromModel = false;
            }

            return Task.CompletedTask;
        }
    }
}
