using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// An int: shows the int that its function displays and sends it a requested int.
    /// </summary>
    public class IntAssignerControlViewModel : AssignerControlViewModel
    {
        private int intValue;

        /// <summary>Starts at initValue until the function displays its value.</summary>
        public IntAssignerControlViewModel(int initValue = 0)
        {
            intValue = initValue;
        }

        public int IntValue
        {
            get { return intValue; }
            private set
            {
                if (value == intValue)
                    return;
                intValue = value;
                OnPropertyChanged(nameof(IntValue));
            }
        }

        /// <summary>Raised with each int the function displays that changes the value.</summary>
        public event EventHandler<IntValueEventArgs> IntValueChanged;

        /// <summary>
        /// Sends the int to the function; IntValue changes when the function displays it.
        /// Dropped while no control is built.
        /// </summary>
        public void RequestSetValue(int value)
        {
            EventAssignerControl?.Send(new IntValueEventArgs(value));
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is IntValueEventArgs intArgs && intArgs.IntValue != intValue)
            {
                IntValue = intArgs.IntValue;
                IntValueChanged?.Invoke(this, intArgs);
            }
        }
    }
}
