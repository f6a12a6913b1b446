/*
 * Turns each press of a tempo button into a tap on a tap timer and sends the tempo value the timer
 * returns through the assigner control. Prepare data of the real-valued kind goes to the timer,
 * while incoming display values are ignored.
 */
using System.Windows.Input;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel
{
    public class TempoButtonViewModel : AssignerControlViewModel
    {
        private readonly TempoTapTimer tapTimer;
        private ICommand actualPrePressCommand;

        public TempoButtonViewModel()
        {
            tapTimer = new TempoTapTimer();
            CreateCommands();
        }


        public ICommand ActualPrePressCommand
        {
            get { return actualPrePressCommand; }
            protected set { actualPrePressCommand = value; }
        }

        private void CreateCommands()
        {
            ActualPrePressCommand = new AttachedCommandBehavior.SimpleCommand
            {
                ExecuteDelegate = OnActualPrePress
            };
        }

        protected override void HandleDisplay(ValueEventArgs e)
        {
        }

        protected override void HandlePrepare(PrepareEventArgs e)
        {
            // Only RealPrepareEventArgs reach the timer; any other kind of prepare data is
            // dropped.
            if (e is RealPrepareEventArgs )
                tapTimer.HandlePrepareData(e as RealPrepareEventArgs);
        }

        private void SendTappedTempo()
        {
            RealValueEventArgs valueEventArgs =  tapTimer.TapInput();
            // A null result from TapInput, or no attached assigner control, means this press sends
            // nothing; the tap has still been given to the timer.
            if (valueEventArgs != null && EventAssignerControl != null)
            {
                EventAssignerControl.Send(valueEventArgs);

            }
        }

        private void OnActualPrePress(object parameter)
        {
            SendTappedTempo();
        }
    }
}
