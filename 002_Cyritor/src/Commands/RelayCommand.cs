/*
 * Wraps a delegate as a WPF ICommand that can always run, casting its parameter to T before
 * calling the delegate.
 */
using System;
using System.Windows.Input;

namespace Cyritor.Commands
{
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> m_execute;

        public RelayCommand(Action<T> execute)
        {
            m_execute = execute;
        }

        /// <summary>
        /// Adding and removing handlers does nothing, so the command never signals a change in
        /// whether it can run.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // A parameter that is not a T throws InvalidCastException, and null throws when T is a
            // non-nullable value type.
            m_execute((T)parameter);
        }
    }
}
