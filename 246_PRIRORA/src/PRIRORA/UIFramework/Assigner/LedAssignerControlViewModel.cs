using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// An LED: shows the LED state and colour that its function displays.
    /// </summary>
    public class LedAssignerControlViewModel : AssignerControlViewModel, IHasBoolLedStateAndMainColour
    {
        private LedStatus ledStatus;
        private bool boolLedState;

        public LedStatus LedStatus
        {
            get { return ledStatus; }
            private set
            {
                if (value == ledStatus)
                    return;
                ledStatus = value;
                OnPropertyChanged(nameof(LedStatus));
            }
        }

        /// <summary>Whether the LED is lit (any state but not set and off).</summary>
        public bool BoolLedState
        {
            get { return boolLedState; }
            set
            {
                if (value == boolLedState)
                    return;
                boolLedState = value;
                OnPropertyChanged(nameof(BoolLedState));
                BoolLedStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler BoolLedStateChanged;

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is LedValueEventArgs ledArgs)
            {
                LedStatus = ledArgs.LedStatus;
                BoolLedState = ledArgs.LedStatus != LedStatus.NotSet && ledArgs.LedStatus != LedStatus.Off;
                if (ledArgs.MainColour != LedColourType.NotSet)
                    MainColour = ledArgs.MainColour;
            }
        }
    }
}
