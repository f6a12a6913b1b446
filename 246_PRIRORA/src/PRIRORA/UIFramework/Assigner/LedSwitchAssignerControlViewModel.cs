using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A switch with an LED: shows the LED of its function and sends it the switch's events.
    /// </summary>
    public class LedSwitchAssignerControlViewModel : LedAssignerControlViewModel
    {
        public LedSwitchAssignerControlViewModel()
        {
            ActualPrePressCommand = new SimpleCommand { ExecuteDelegate = x => SendSwitchEvent(SwitchValueEventArgs.PrePress) };
            ActualPressCommand = new SimpleCommand { ExecuteDelegate = x => SendSwitchEvent(SwitchValueEventArgs.Press) };
            ActualOnCommand = new SimpleCommand { ExecuteDelegate = x => SendSwitchEvent(SwitchValueEventArgs.On) };
        }

        public ICommand ActualPrePressCommand { get; private set; }

        public ICommand ActualPressCommand { get; private set; }

        public ICommand ActualOnCommand { get; private set; }

        /// <summary>Sends a press to the function, as the press command does (253's channel details and strips call it).</summary>
        public void SendPress()
        {
            SendSwitchEvent(SwitchValueEventArgs.Press);
        }

        /// <summary>Sends the first half of a press (118's LED switch connector; SendRelease ends it).</summary>
        public void SendPrePress()
        {
            SendSwitchEvent(SwitchValueEventArgs.PrePress);
        }

        /// <summary>Sends the release that ends a press begun by SendPrePress.</summary>
        public void SendRelease()
        {
            SendSwitchEvent(SwitchValueEventArgs.Release);
        }

        /// <summary>
        /// Switches the function off (the clear of a lit clip flag).
        /// </summary>
        public void SendOff()
        {
            SendSwitchEvent(SwitchValueEventArgs.Off);
        }

        /// <summary>
        /// Switches the function on.
        /// </summary>
        public void SendOn()
        {
            SendSwitchEvent(SwitchValueEventArgs.On);
        }

        /// <summary>
        /// Sends the switch event to the function; dropped while no control is built.
        /// </summary>
        private void SendSwitchEvent(SwitchValueEventArgs switchEvent)
        {
            EventAssignerControl?.Send(switchEvent);
        }
    }
}
