/*
 * Lets the view send tablet data through the assigner. InputCommand wraps SendInput, which expects
 * a TabletDataValueEventArgs as the command parameter. SendInput stores that value in InputValue,
 * which raises a change notification, and then passes it to EventAssignerControl.Send. When no
 * EventAssignerControl is attached, executing the command does nothing.
 */
namespace PRIRORA.ViewModel.Connectivity
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Input;

    using PRIRORA.NetworkTypes.TabletBridge;
    using AssignerLib;
    using AttachedCommandBehavior;
    using UIFramework.Assigner;

    /// <summary>
    /// ViewModel for displaying and sending <see cref="TabletDataValueEventArgs"/> events.
    /// </summary>
    public class ControllerConnectivityInputViewModel : AssignerControlViewModel
    {
        private TabletDataValueEventArgs inputValue;
        private ICommand inputCommand;

        public ControllerConnectivityInputViewModel()
        {
            // The command is built here, and the protected setter lets derived classes replace it.
            this.InputCommand = new SimpleCommand { ExecuteDelegate = this.SendInput };
        }

        public TabletDataValueEventArgs InputValue
        {
            get { return this.inputValue; }
            set
            {
                // Equal values, including two nulls, skip both the assignment and the
                // notification.
                if (object.Equals(value, this.inputValue))
                {
                    return;
                }

                this.inputValue = value;
                OnPropertyChanged("InputValue");
            }
        }

        public ICommand InputCommand
        {
            get { return this.inputCommand; }
            protected set { this.inputCommand = value; }
        }

        private void SendInput(object parameter)
        {
            if (this.EventAssignerControl != null)
            {
                // A parameter of any other type makes this cast throw InvalidCastException, while
                // a null parameter passes the cast and is sent as null.
                this.InputValue = (TabletDataValueEventArgs)parameter;
                this.EventAssignerControl.Send(this.InputValue);
            }
        }
    }
}
