using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A bool: true while its function's LED is lit. Derived classes may set BoolValue from other
    /// inputs as well (026's LED state view model also reads the prepare).
    /// </summary>
    public class BoolAssignerControlViewModel : AssignerControlViewModel
    {
        private bool boolValue;

        public bool BoolValue
        {
            get { return boolValue; }
            protected set
            {
                if (value == boolValue)
                    return;
                boolValue = value;
                OnPropertyChanged(nameof(BoolValue));
                BoolValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler BoolValueChanged;

        /// <summary>Sets BoolValue from an LED value of the function: lit is any state but not set and off.</summary>
        protected virtual void SetBoolValueFromLedValueEventArgs(LedValueEventArgs ledValue)
        {
            BoolValue = ledValue.LedStatus != LedStatus.NotSet && ledValue.LedStatus != LedStatus.Off;
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is LedValueEventArgs ledArgs)
                SetBoolValueFromLedValueEventArgs(ledArgs);
        }
    }
}
