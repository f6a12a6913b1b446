using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// An enum value of whatever type its function prepares, as an int: shows the value that the
    /// function displays and sends it a requested value of the prepared type.
    /// </summary>
    public class EnumValueAssignerControlViewModel : AssignerControlViewModel
    {
        private Type enumValueEventArgsType;
        private int currentValue;

        public int CurrentValue
        {
            get { return currentValue; }
            private set
            {
                if (value == currentValue)
                    return;
                currentValue = value;
                OnPropertyChanged(nameof(CurrentValue));
                CurrentValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CurrentValueChanged;

        /// <summary>
        /// Sends the value with that int to the function; dropped until an enum prepare has come.
        /// </summary>
        public void RequestSetValue(int value)
        {
            if (EventAssignerControl == null || enumValueEventArgsType == null)
                return;
            EventAssignerControl.Send(EnumValueEventArgs.BuildEnumValueEventArgs(enumValueEventArgsType, value));
        }

        protected override void HandlePrepare(PrepareEventArgs prepareEventArgs)
        {
            enumValueEventArgsType = (prepareEventArgs as EnumPrepareEventArgs)?.EnumValueEventArgsType;
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is EnumValueEventArgs enumArgs)
                CurrentValue = enumArgs.EnumValueAsInt;
        }
    }
}
