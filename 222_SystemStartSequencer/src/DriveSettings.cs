/*
 * Holds an immutable pair of values with value-based equality, so instances can serve as
 * dictionary or set keys; both components go through EqualityComparer.Default, which accepts null
 * values.
 */
using System;
using System.Collections.Generic;

namespace SystemStartSequencer
{
    internal sealed class DriveSettings<T0, T1>
    {
        public T0 xElement { get; }
        public T1 attribute { get; }

        public DriveSettings(T0 xElement, T1 attribute)
        {
            this.xElement = xElement;
            this.attribute = attribute;
        }

        public override bool Equals(object obj)
        {
            return obj is DriveSettings<T0, T1> settings1 &&
                   EqualityComparer<T0>.Default.Equals(xElement, settings1.xElement) &&
                   EqualityComparer<T1>.Default.Equals(attribute, settings1.attribute);
        }

        /// <summary>
        /// Folds both component hashes into a fixed seed with a fixed multiplier, so two pairs that
        /// are Equals always produce the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return ((unchecked(976970602 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(xElement)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(attribute);
        }

        public override string ToString()
        {
            return $"{{ {nameof(xElement)} = {xElement}, {nameof(attribute)} = {attribute} }}";
        }
    }
}
