using System;
using System.Collections.Generic;

namespace Effects.ViewModels
{
    /// <summary>
    /// Holds a display value together with its slot value.
    /// </summary>
    /// <remarks>
    /// <para><see cref="DisplayAndSlotValue{T0, T1}"/></para>
    /// <para>
    /// This data type is immutable; the values provided to its constructor cannot be changed afterwards. If mutable properties or field values (of reference types) 
    /// are used as parameters to its constructor, care should be taken to ensure their value is not changed after construction.
    /// </para>
    /// This type has a structural equality implementation, meaning the <c>Object.Equals</c> method
    /// is defined to have value semantics.
    /// </remarks>
    internal sealed class DisplayAndSlotValue<T0, T1>
    {
        /// <summary>
        /// Initializes this record class-structured instance.
        /// </summary>
        /// <param name="captionID">The first parameter.</param>
        /// <param name="firstAddress">The second parameter.</param>
        public DisplayAndSlotValue(T0 captionID, T1 firstAddress)
        {
            // Both values are stored exactly as given, with no null check, so either may be null.
            // Equals, GetHashCode and ToString all use EqualityComparer defaults or string
            // formatting, which accept null. Because Equals and GetHashCode read these two
            // properties, a mutable reference passed here must not change while the instance is a
            // key in a dictionary or set, or lookups will miss it.
            Display = captionID;
            // The equality and hash both cover SlotVal, so two instances with the same Display but
            // different SlotVal values are different keys.
            SlotVal = firstAddress;
        }

        /// <summary>
        /// Request an assigned response for this instances "Display" parameter.
        /// </summary>
        /// <value>The assigned data.</value>
        public T0 Display { get; }

        /// <summary>
        /// Request an assigned response for this instances "SlotVal" parameter.
        /// </summary>
        /// <value>The assigned data.</value>
        public T1 SlotVal { get; }

        /// <override>
        /// Returns a value that indicates whether this instance is equal to a specified object.
        /// </override>
        public override bool Equals(object value) => value is DisplayAndSlotValue<T0, T1> em && EqualityComparer<T0>.Default.Equals(Display, em.Display) && EqualityComparer<T1>.Default.Equals(SlotVal, em.SlotVal);

        /// <override>
        /// Returns the hash code for this instance.
        /// </override>
        public override int GetHashCode() => (unchecked(-926636921 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(Display)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(SlotVal);

        /// <override>
        /// Returns a string representation of the value of this instance.
        /// </override>
        public override string ToString() => $"{{ Display = {Display}, SlotVal = {SlotVal} }}";
    }
}
