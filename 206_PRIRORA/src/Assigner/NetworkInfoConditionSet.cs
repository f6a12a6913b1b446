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
    internal sealed class NetworkInfoConditionSet<T0, T1>
    {
        /// <summary>
        /// Construct pair
        /// </summary>
        /// <param name="control">Control</param>
        /// <param name="function">Function</param>
        [DebuggerHidden]
        public NetworkInfoConditionSet(T0 control, T1 function)
        {
            // The pair is immutable once built; Equals and GetHashCode depend on both fields, so
            // it can serve as a dictionary key or set member.
            controlValue = control;
            functionValue = function;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 controlValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 functionValue;

        /// <summary>
        /// Control
        /// </summary>
        public T0 control => controlValue;

        /// <summary>
        /// Function
        /// </summary>
        public T1 function => functionValue;

        /// <summary>
        /// Standard overriden Equals function
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Whether value has the same elements as this</returns>
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Two pairs are equal only if the other is exactly this generic type and both elements
            // match under their default comparers; null elements compare equal to each other.
            return value is NetworkInfoConditionSet<T0, T1> networkInfoConditionSet &&
                EqualityComparer<T0>.Default.Equals(controlValue, networkInfoConditionSet.controlValue) &&
                EqualityComparer<T1>.Default.Equals(functionValue, networkInfoConditionSet.functionValue);
        }

        /// <summary>
        /// Standard overriden hash calculating function
        /// </summary>
        /// <returns>Object's hash</returns>
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Hash mixes both elements with a fixed seed and multiplier so swapping control and
            // function usually gives a different hash. Any change here must stay consistent with
            // Equals.
            return (unchecked(1899156865 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(controlValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(functionValue);
        }

        /// <summary>
        /// Simple text rendering
        /// </summary>
        /// <returns>Contents as text</returns>
        [DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces emit literal braces, e.g. "{ control = A, function = B }".
            return $"{{ control = {controlValue}, function = {functionValue} }}";
        }
    }
}
