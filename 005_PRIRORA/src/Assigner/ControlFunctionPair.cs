namespace PRIRORA.AssignerLib
{
    /// <summary>
    ///     An immutable pair holding a control and a function value.
    /// </summary>
    internal sealed class ControlFunctionPair<T0, T1>
    {
        #region Constructor

        /// <summary>Initializes an instance of a <see cref="ControlFunctionPair{T0, T1}"/>.</summary>
        /// <param name="first">The first value; it is encapsulated by the <see cref="control" /> property.</param>
        /// <param name="second">The second value; it is encapsulated by the <see cref="function" /> property.</param>
        [System.Diagnostics.DebuggerHidden]
        public ControlFunctionPair(T0 first, T1 second)
        {
            // The pair never changes after construction, so instances can be shared between
            // threads and used as dictionary keys.
            this.first = first;
            this.second = second;
        }

        #endregion

        #region Parameter Properties

        /// <summary>The first value of the pair. This is a read-only property.</summary>
        public T0 control => first;

        ///<summary>The second value of the pair. This is a read-only property.</summary>
        public T1 function => second;

        #endregion

        #region Parameter Fields

        /// <summary>
        /// Hidden from the debugger view because the public properties already show the same
        /// values.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 first;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 second;

        #endregion

        #region Equals, GetHashCode, and ToString

        /// <summary>
        /// Two pairs are equal only when both members match under the default comparer, so a null
        /// member equals only another null member.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            return value is ControlFunctionPair<T0, T1> pair
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, pair.first)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, pair.second);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Mixes both members in order with a fixed seed and multiplier, so swapping the values
            // gives a different hash; overflow wraps silently.
            return (unchecked(1899156865 * -1521134295)
                 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(second);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // A null member prints as an empty string instead of throwing.
            return string.Format(null, "{{ control = {0}, function = {1} }}",
                first != null ? first.ToString() : string.Empty,
                second != null ? second.ToString() : string.Empty);
        }

        #endregion
    }
}
