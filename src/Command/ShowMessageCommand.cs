/*
 * Command that can always execute, does nothing when executed, and never raises CanExecuteChanged.
 */
using System;
using System.Windows.Input;

namespace Nexo_Import_Towarow_XLS.Command
{
    public class ShowMessageCommand : ICommand
    {
        public void Execute(object parameter)
        {
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
