/*
 * Holds a dialog's choice between black bars and full screen: both selection actions set one flag,
 * Apply reports that flag through OnApply and then closes, and Cancel closes without raising the
 * event.
 */
using System;
using Caliburn.Micro;

namespace Tobii.EyeX.Interaction.Tray.ViewModels
{
    public class BlackBarsViewModel : Screen
    {
        private bool _blackBarsChecked;

        public event EventHandler<bool> OnApply;

        public bool BlackBarsChecked
        {
            get => _blackBarsChecked;
            set
            {
                // Returning early on an equal value stops change notifications when the choice is
                // unchanged.
                if (value == _blackBarsChecked)
                {
                    return;
                }

                _blackBarsChecked = value;
                NotifyOfPropertyChange(() => BlackBarsChecked);
            }
        }
        
        public void Apply()
        {
            OnApply?.Invoke(this, _blackBarsChecked);
            TryCloseAsync();
        }

        public void BlackBarsSelected()
        {
            BlackBarsChecked = true;
        }

        public void FullScreenSelected()
        {
            BlackBarsChecked = false;
        }

        public void Cancel()
        {
            TryCloseAsync();
        }
    }
}
