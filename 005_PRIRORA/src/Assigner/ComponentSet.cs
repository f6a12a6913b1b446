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
    internal sealed class ComponentSet<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 ctrlValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 fnValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentSet{T0,T1}"/> class.
        /// </summary>
        /// <param name="ctrlValue">The control.</param>
        /// <param name="fnValue">The function.</param>
        [DebuggerHidden]
        public ComponentSet(T0 ctrlValue, T1 fnValue)
        {
            // Values are set once here; the readonly fields keep equality and hashing stable for
            // the life of the pair.
            this.ctrlValue = ctrlValue;
            this.fnValue = fnValue;
        }

        /// <summary>
        /// Gets the ctrl.
        /// </summary>
        /// <value>The ctrl.</value>
        public T0 ctrl
        {
            get
            {
                return ctrlValue;
            }
        }

        /// <summary>
        /// Gets the function.
        /// </summary>
        /// <value>The function.</value>
        public T1 fn
        {
            get
            {
                return fnValue;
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
            // Two pairs match only when both members match under their types' default comparers; a
            // pair never equals an instance of another generic type or of the other pair class.
            return value is ComponentSet<T0, T1> args
                && EqualityComparer<T0>.Default.Equals(ctrlValue, args.ctrlValue) && EqualityComparer<T1>.Default.Equals(fnValue, args.fnValue);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Combines member hashes in order with a fixed seed and multiplier; arithmetic wraps
            // on overflow, and order matters, so reversing members changes the hash.
            return ((unchecked(-881103925 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(ctrlValue)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(fnValue);
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        [DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces are literal, so the output reads like "{ ctrl = A, fn = B }".
            return string.Format("{{ ctrl = {0}, fn = {1} }}", ctrlValue, fnValue);
        }
    }
}
