using System.Collections.Generic;
using System.Diagnostics;

namespace TempestDante.Metering
{
    /// <summary>
    /// Represents a grouping of meter values and their slot number.
    /// </summary>
    /// <typeparam name="T0">Specifies the meter value type.</typeparam>
    /// <typeparam name="T1">Specifies the slot number type.</typeparam>
    internal sealed class MeterSlotPair<T0, T1>
    {
        /// <summary>
        /// Maintains a reference to the meter value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 meter;
        /// <summary>
        /// Maintains a reference to the slot number.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 slot;

        /// <summary>
        /// Initializes this instance of the <see cref="MeterSlotPair{T0, T1}"/> type.
        /// </summary>
        /// <param name="meter">Specifies the meter value to group.</param>
        /// <param name="slot">Specifies the slot number to group.</param>
        [DebuggerHidden]
        public MeterSlotPair(T0 meter, T1 slot)
        {
            // The pair is immutable, so its hash code stays stable while it is held as a
            // dictionary key or set member.
            this.meter = meter;
            // Equality and hashing combine both values through EqualityComparer default, so two
            // pairs match only when the meter and the slot both match.
            this.slot = slot;
        }

        /// <summary>
        /// Gets a reference to the meter value.
        /// </summary>
        public T0
        meterValue => meter;

        /// <summary>
        /// Gets a reference to the slot number.
        /// </summary>
        public T1
        slotNumber => slot;

        /// <summary>
        /// Determines whether the object is equal to the specified object.
        /// </summary>
        /// <param name="value">Specifies the object to compare.</param>
        /// <returns><see langword="true"/> when the objects are equal; otherwise, <see langword="false"/>.</returns>
        [DebuggerHidden]
        public override bool Equals(object value) => (value is MeterSlotPair<T0, T1> typed)
            && EqualityComparer<T0>.Default.Equals(meter, typed.meter)
            && EqualityComparer<T1>.Default.Equals(slot, typed.slot);

        /// <summary>
        /// Produces a hash code of the object.
        /// </summary>
        /// <returns>The hash code.</returns>
        [DebuggerHidden]
        public override int GetHashCode() => ((unchecked(438336273 * -1521134295) +
            EqualityComparer<T0>.Default.GetHashCode(meter)) * -1521134295) +
            EqualityComparer<T1>.Default.GetHashCode(slot);

        /// <summary>
        /// Represents the current instance as a <see cref="string"/> value.
        /// </summary>
        /// <returns>The <see cref="string"/> representation.</returns>
        [DebuggerHidden]
        public override string
        ToString() => string.Format(null, "{{ meterValue = {0}, slotNumber = {1} }}", meter?.ToString(), slot?.ToString());
    }
}
