/*
 * Immutable generic pair of a component value and a format label value, compared by value. Equals
 * and GetHashCode both use the default equality comparers of the two type arguments, so equal
 * pairs always hash alike and can serve as dictionary or set keys.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace ConsoleIO
{
    internal sealed class StreamProvider<TOne, TTwo>
    {

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly TOne componentValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly TTwo formatLabelValue;

        [DebuggerHidden]
        public StreamProvider(TOne component, TTwo formatLabel)
        {
            this.componentValue = component;
            this.formatLabelValue = formatLabel;
        }

        public TOne component { get { return componentValue; } }

        public TTwo formatLabel { get { return formatLabelValue; } }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as-cast yields null for null or for any other type, including a pair with
            // different type arguments, so those compare unequal.
            var other = value as StreamProvider<TOne, TTwo>;
            return other != null
                && EqualityComparer<TOne>.Default.Equals(componentValue, other.componentValue)
                && EqualityComparer<TTwo>.Default.Equals(formatLabelValue, other.formatLabelValue);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = -1311562358;
                // unchecked lets the multiply-and-add wrap on overflow; because the two values
                // enter in a fixed order, swapped values generally hash differently.
                hash = hash * -1521134295 + EqualityComparer<TOne>.Default.GetHashCode(componentValue);
                hash = hash * -1521134295 + EqualityComparer<TTwo>.Default.GetHashCode(formatLabelValue);
                return hash;
            }
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print literal braces, and a null field prints as empty text; for
            // example, values 5 and null give "{ component = 5, formatLabel =  }".
            return string.Format("{{ component = {0}, formatLabel = {1} }}",
                componentValue != null ? componentValue.ToString() : null,
                formatLabelValue != null ? formatLabelValue.ToString() : null);
        }
    }
}
