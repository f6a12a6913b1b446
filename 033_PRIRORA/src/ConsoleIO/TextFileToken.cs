/*
 * Immutable generic pair of a component value and a format label, exposed through the lowercase
 * properties component and formatLabel. Equality holds only when both values are equal under their
 * default comparers, and the hash mixes both component hashes. This lets the type serve as a
 * dictionary key as long as the component values themselves do not change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ConsoleIO {
	internal sealed class TextFileToken<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly       T0 componentValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly       T1 formatLabelValue;


        [DebuggerHidden]
	    public TextFileToken(T0 componentValue, T1 formatLabelValue)
	    {
	        this.componentValue   = componentValue;
	        this.formatLabelValue = formatLabelValue;
	    }
        
        public T0 component => componentValue;

        public T1 formatLabel => formatLabelValue;

        /// <inheritdoc />
        [DebuggerHidden]
		public override bool Equals(object value)
        {
            return value is TextFileToken<T0, T1> other && EqualityComparer<T0>.Default.Equals(componentValue, other.componentValue) && EqualityComparer<T1>.Default.Equals(formatLabelValue, other.formatLabelValue);
        }

        /// <inheritdoc />
        [DebuggerHidden]
		public override int GetHashCode()
        {
            return(unchecked(-1311562358 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(componentValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(formatLabelValue);
        }

        /// <inheritdoc />
        [DebuggerHidden]
		public override string ToString()
        {
            // Both values are listed by property name; the doubled braces produce literal braces
            // in the interpolated string.
            return $"{{ component = {componentValue}, formatLabel = {formatLabelValue} }}";
        }
    }
}
