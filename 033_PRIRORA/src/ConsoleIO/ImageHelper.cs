/*
 * Immutable pair of two values with value equality, a combined hash and a readable string form, so
 * instances can serve as dictionary keys.
 */
using System.Collections.Generic;

namespace ConsoleIO
{
    internal sealed class ImageHelper<T0, T1>
    {
        public T0 component { get; }
        public T1 formatLabel { get; }

        public ImageHelper(T0 component, T1 formatLabel)
        {
            this.component = component;
            this.formatLabel = formatLabel;
        }

        /// <summary>
        /// Equal only to another ImageHelper with the same type arguments whose two members are
        /// equal under the default comparers. Null or any other type gives false.
        /// </summary>
        public override bool Equals(object value)
        {
            var other = value as ImageHelper<T0, T1>;
            return other != null
                   && EqualityComparer<T0>.Default.Equals(component, other.component)
                   && EqualityComparer<T1>.Default.Equals(formatLabel, other.formatLabel);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes both member hashes with a seed and multiplier inside unchecked, so
                // overflow wraps instead of throwing. A null member contributes 0 through the
                // default comparer.
                return (-1311562358 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(component)) * -1521134295
                       + EqualityComparer<T1>.Default.GetHashCode(formatLabel);
            }
        }

        public override string ToString()
        {
            // Doubled braces emit literal braces, and a null member prints as empty text.
            return string.Format(null, "{{ component = {0}, formatLabel = {1} }}",
                component?.ToString(), formatLabel?.ToString());
        }
    }
}
