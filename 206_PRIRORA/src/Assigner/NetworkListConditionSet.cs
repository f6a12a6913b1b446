using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.Assigner
{
    /// <summary>
    /// Pair of objects */e.g.* predicates
    /// </summary>
    /// <typeparam name="T0"></typeparam>
    /// <typeparam name="T1"></typeparam>
    internal sealed class NetworkListConditionSet<T0, T1>
    {
        /// <summary>
        /// Construct pair
        /// </summary>
        /// <param name="ctrl">Control</param>
        /// <param name="fn">Function</param>
        [DebuggerHidden]
        public NetworkListConditionSet(T0 ctrl, T1 fn)
        {
            // The pair is immutable once built; equality and hashing depend on both fields, so it
            // can serve as a dictionary key.
            ctrlValue = ctrl;
            fnValue = fn;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 ctrlValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 fnValue;

        /// <summary>
        /// Control
        /// </summary>
        public T0 ctrl => ctrlValue;

        /// <summary>
        /// Function
        /// </summary>
        public T1 fn => fnValue;

        /// <summary>
        /// Standard overriden Equals function
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Whether value has the same elements as this</returns>
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Equal only to the same generic type with both elements matching under default
            // comparers; null elements compare equal to each other.
            return value is NetworkListConditionSet<T0, T1> networkListConditionSet &&
                EqualityComparer<T0>.Default.Equals(ctrlValue, networkListConditionSet.ctrlValue) &&
                EqualityComparer<T1>.Default.Equals(fnValue, networkListConditionSet.fnValue);
        }

        /// <summary>
        /// Standard overriden hash calculating function
        /// </summary>
        /// <returns>Object's hash</returns>
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Hash mixes both elements with a fixed seed and multiplier; keep it consistent with
            // Equals if either changes.
            return (unchecked(-881103925 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(ctrlValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(fnValue);
        }

        /// <summary>
        /// Simple text rendering
        /// </summary>
        /// <returns>Contents as text</returns>
        [DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces emit literal braces, e.g. "{ ctrl = A, fn = B }".
            return $"{{ ctrl = {ctrlValue}, fn = {fnValue} }}";
        }
    }
}
