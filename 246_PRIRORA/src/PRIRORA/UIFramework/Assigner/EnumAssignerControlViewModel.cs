using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// An enum value of type T: shows the value that its function displays and sends it a
    /// requested value.
    /// </summary>
    public class EnumAssignerControlViewModel<T> : AssignerControlViewModel where T : struct, Enum
    {
        private T value;

        public T Value
        {
            get { return value; }
            private set
            {
                if (Equals(value, this.value))
                    return;
                this.value = value;
                OnPropertyChanged(nameof(Value));
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ValueChanged;

        /// <summary>
        /// Sends the value to the function; Value changes when the function displays it. Dropped
        /// while no control is built.
        /// </summary>
        public void RequestSetValue(T requestedValue)
        {
            EventAssignerControl?.Send(EnumValueEventArgs<T>.GetEnumValueEventArgs(requestedValue));
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is EnumValueEventArgs<T> enumArgs)
                Value = enumArgs.EnumValue;
        }
    }
}
