/*
 * Holds a boolean value and exposes InvertState, a command that flips that value each time it
 * executes.
 */
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.IO
{
    public class BoolViewModel : PropertyViewModel<bool>
    {
        public BoolViewModel()
        {
            InvertState = new AttachedCommandBehavior.SimpleCommand()
            {
                ExecuteDelegate = Invert
            };
        }

        public ICommand InvertState { get; private set; }

        private void Invert(object parameter)
        {
            // Ignores the command parameter and toggles through the Value property.
            Value = !Value;
        }
    }
}
