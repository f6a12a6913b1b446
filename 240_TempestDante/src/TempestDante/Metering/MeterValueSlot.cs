/*
 * An immutable pair of a meter value and a slot number, with equality, hashing and text based on
 * both parts. Two instances are equal when both components match under their types' default
 * comparers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace TempestDante.Metering
{
    sealed class MeterValueSlot<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 meterValueField;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 slotNumberField;

        [DebuggerHidden]
        public MeterValueSlot(T0 meterValue, T1 slotNumber)
        {
            this.meterValueField = meterValue;
            this.slotNumberField = slotNumber;
        }

        public T0 meterValue => meterValueField;

        public T1 slotNumber => slotNumberField;

        /// <summary>
        /// Returns false for null or for any other type. Otherwise it compares the two components
        /// in order.
        /// </summary>
        [DebuggerHidden]
        public override bool Equals(object value) =>
            value is MeterValueSlot<T0, T1> obj &&
           EqualityComparer<T0>.Default.Equals(meterValueField, obj.meterValueField) &&
           EqualityComparer<T1>.Default.Equals(slotNumberField, obj.slotNumberField);

        /// <summary>
        /// Mixes the two component hashes with a fixed seed and multiplier. Unchecked arithmetic
        /// lets overflow wrap instead of throwing, and equal pairs always hash alike.
        /// </summary>
        [DebuggerHidden]
        public override int GetHashCode() => unchecked((438336273 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(meterValueField)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(slotNumberField));
        /// <summary>
        /// The doubled braces print as literal braces, giving text such as "{ meterValue = 5,
        /// slotNumber = 3 }".
        /// </summary>
        [DebuggerHidden]
        public override string ToString() => $"{{ {nameof(meterValue)} = {this.meterValue}, {nameof(slotNumber)} = {this.slotNumber} }}";
    }
}
