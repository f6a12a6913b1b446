using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Immutable pair of a control and a function.
    /// </summary>
    /// <typeparam name="T0">Type of the control.</typeparam>
    /// <typeparam name="T1">Type of the function.</typeparam>
    [DebuggerDisplay("{ToString(),nq}")]
    internal sealed class BookmarkOptions<T0, T1>
    {
        /// <summary>
        /// The fields are hidden from the debugger because DebuggerDisplay already shows both
        /// values through ToString.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 controlValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 functionValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="BookmarkOptions{T0,T1}"/> class.
        /// </summary>
        /// <param name="controlValue">The control.</param>
        /// <param name="functionValue">The function.</param>
        [DebuggerHidden]
        public BookmarkOptions(T0 controlValue, T1 functionValue)
        {
            // Both values are stored as given and never change afterwards, so a pair used as a
            // dictionary key keeps a stable hash as long as its members do.
            this.controlValue = controlValue;
            this.functionValue = functionValue;
        }

        /// <summary>
        /// Gets the control.
        /// </summary>
        /// <value>The control.</value>
        public T0 control
        {
            get
            {
                return controlValue;
            }
        }

        /// <summary>
        /// Gets the function.
        /// </summary>
        /// <value>The function.</value>
        public T1 function
        {
            get
            {
                return functionValue;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="value">The <see cref="object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Equality is by value: two pairs match only if both members match under the default
            // comparer for their type, so a null member equals only a null member.
            return value is BookmarkOptions<T0, T1> args
                && EqualityComparer<T0>.Default.Equals(controlValue, args.controlValue) && EqualityComparer<T1>.Default.Equals(functionValue, args.functionValue);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed times the multiplier is folded with overflow allowed, then each member hash
            // is mixed in order, so swapping control and function gives a different hash; null
            // members hash through the default comparer.
            return ((unchecked(1899156865 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(controlValue)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(functionValue);
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        [DebuggerHidden]
        public override string ToString()
        {
            // The doubled braces print as literal braces, giving for example "{ control = A,
            // function = B }".
            return string.Format("{{ control = {0}, function = {1} }}", controlValue, functionValue);
        }
    }
}
