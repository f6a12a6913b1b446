namespace PRIRORA.AssignerLib
{
    /// <summary>
    ///     An immutable pair holding a control and a function value.
    /// </summary>
    internal sealed class CtrlFnPair<T0, T1>
    {
        #region Constructor

        /// <summary>Initializes an instance of a <see cref="CtrlFnPair{T0, T1}"/>.</summary>
        /// <param name="first">The first value; it is encapsulated by the <see cref="ctrl" /> property.</param>
        /// <param name="second">The second value; it is encapsulated by the <see cref="fn" /> property.</param>
        [System.Diagnostics.DebuggerHidden]
        public CtrlFnPair(T0 first, T1 second)
        {
            // Both members are fixed here and never reassigned afterwards.
            this.first = first;
            this.second = second;
        }

        #endregion

        #region Parameter Properties

        /// <summary>The first value of the pair. This is a read-only property.</summary>
        public T0 ctrl => first;

        ///<summary>The second value of the pair. This is a read-only property.</summary>
        public T1 fn => second;

        #endregion

        #region Parameter Fields

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 first;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 second;

        #endregion

        #region Equals, GetHashCode, and ToString

        /// <summary>
        /// Equality compares both members with the default comparer for each type argument, so null
        /// equals only null.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            return value is CtrlFnPair<T0, T1> pair
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, pair.first)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, pair.second);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Order-sensitive hash over both members with its own seed; arithmetic is allowed to
            // wrap.
            return (unchecked(-881103925 * -1521134295)
                 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(second);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Null members are shown as empty text so formatting never fails.
            return string.Format(null, "{{ ctrl = {0}, fn = {1} }}",
                first != null ? first.ToString() : string.Empty,
                second != null ? second.ToString() : string.Empty);
        }

        #endregion
    }
}
