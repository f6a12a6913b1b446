using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A real-valued control whose function counts in whole numbers (a port, a device number, a
    /// temperature): its value as an int, and ints requested as real values.
    /// </summary>
    public class RealAsIntAssignerControlViewModel : RealAssignerControlViewModel
    {
        private int realAsIntValue;

        /// <summary>The function's displayed value, rounded to an int.</summary>
        public int RealAsIntValue
        {
            get { return realAsIntValue; }
            private set
            {
                if (value == realAsIntValue)
                    return;
                realAsIntValue = value;
                OnPropertyChanged(nameof(RealAsIntValue));
                RealAsIntValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler RealAsIntValueChanged;

        /// <summary>The lowest value of the function's travel, rounded to an int.</summary>
        public int Min
        {
            get { return Convert.ToInt32(Value.Minimum); }
        }

        /// <summary>
        /// Sends the value to the function; dropped while no control is built.
        /// </summary>
        public void RequestSetValue(int newValue)
        {
            EventAssignerControl?.Send(new RealValueEventArgs(newValue));
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            base.HandleDisplay(valueEventArgs);
            if (valueEventArgs is RealValueEventArgs realArgs)
                RealAsIntValue = realArgs.RealValueAsInt;
        }
    }
}
