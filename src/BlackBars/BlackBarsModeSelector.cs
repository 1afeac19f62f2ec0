/*
 * Shows the black bars settings window and writes the user's choice back to the engine state. Show
 * seeds the view model's checkbox from the observer, treating an unknown state as enabled, and
 * opens the window. The view model's OnApply event, subscribed once in the constructor, carries
 * the applied value into the observer.
 */
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Tray.Foundation;
using Tobii.EyeX.Interaction.Tray.ViewModels;

namespace Tobii.EyeX.Interaction.Tray.BlackBars
{
    public class BlackBarsModeSelector : IBlackBarsModeSelector
    {
        private readonly IWindowManager _windowManager;
        private readonly IUseBlackBarsStateObserver _useBlackBarsStateObserver;
        private readonly BlackBarsViewModel _blackBarsViewModel;

        public BlackBarsModeSelector(IWindowManager windowManager,
                                     IUseBlackBarsStateObserver useBlackBarsStateObserver,
                                     BlackBarsViewModel blackBarsViewModel)
        {
            _windowManager = windowManager;
            _useBlackBarsStateObserver = useBlackBarsStateObserver;
            _blackBarsViewModel = blackBarsViewModel;
            _blackBarsViewModel.OnApply += BlackBarsViewModelOnOnApply;
        }

        public void Show()
        {
            // The work is marshalled to the UI thread because the window and view model are UI
            // objects; the returned task is not awaited, so Show returns at once.
            Execute.OnUIThreadAsync(async () =>
                                    {
                                        _blackBarsViewModel.BlackBarsChecked = _useBlackBarsStateObserver.GetValueOrDefault(true);
                                        _windowManager.ShowWindow(_blackBarsViewModel);
                                    });
        }

        /// <summary>
        /// Each apply in the window stores the bool raised by OnApply as the new use-black-bars
        /// state.
        /// </summary>
        private void BlackBarsViewModelOnOnApply(object sender, bool blackBarsActive)
        {
            _useBlackBarsStateObserver.SetValue(blackBarsActive);
        }
    }
}
