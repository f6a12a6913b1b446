/*
 * Turns a command parameter into a connection data value, keeps it as a bindable property and
 * forwards it through the assigner control when one is attached.
 */
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Connectivity
{
    public class InvisibleConnectivityInputViewModel : AssignerControlViewModel
    {
        private ConnectionDataValueEventArgs inputValue;
        private ICommand inputCommand;

        public InvisibleConnectivityInputViewModel()
        {
            InputCommand = new SimpleCommand { ExecuteDelegate = SendInput };
        }

      
        public ConnectionDataValueEventArgs InputValue
        {
            get { return inputValue; }
            set
            {
                // Only a value that differs by Equals raises the change notification, so repeating
                // the same value stays silent.
                if (Equals(value, inputValue))
                    return;
                inputValue = value;
                OnPropertyChanged(nameof(InputValue));
            }
        }
        public ICommand InputCommand
        {
            get { return inputCommand; }
            protected set { inputCommand = value; }
        }

      

        private void SendInput(object parameter)
        {
            // With no assigner control attached, nothing happens and InputValue keeps its old
            // value; otherwise the parameter must be a ConnectionDataValueEventArgs or the cast
            // throws.
            if (EventAssignerControl != null)
            {
                InputValue = (ConnectionDataValueEventArgs)parameter;
                EventAssignerControl?.Send(InputValue);
            }
        }
    }
}
