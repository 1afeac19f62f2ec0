/*
 * ICommand adapters that run a delegate. CanExecute always returns true. CanExecuteChanged starts
 * with an empty handler, so it is never null, and neither class raises it.
 */
namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    using System;
    using System.Windows.Input;

    public sealed class ActionCommand<T> : ICommand
        where T : class
    {
        private readonly Action<T> _action;

        public ActionCommand(Action<T> action)
        {
            _action = action;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged = delegate { };

        public void Execute(object parameter)
        {
            // The parameter must be a T: null, or an object of another type, throws
            // InvalidOperationException instead of calling the action.
            var typedParameter = parameter as T;
            if (typedParameter == null)
            {
                throw new InvalidOperationException();
            }

            _action(typedParameter);
        }
    }

    public sealed class ActionCommand : ICommand
    {
        private readonly Action _action;
        
        public ActionCommand(Action action)
        {
            _action = action;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged = delegate { };

        public void Execute(object parameter)
        {
            // The command parameter is ignored.
            _action();
        }
    }
}
