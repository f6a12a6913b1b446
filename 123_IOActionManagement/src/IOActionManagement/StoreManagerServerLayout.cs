namespace IOActionManagement
{
    using System.Collections.Generic;

    /// <summary>
    /// Implements the TupleList (see <see href="https://stackoverflow.com/questions/15945002/list-of-anonymous-types/48558214#48558214" />).
    /// </summary>
    /// <typeparam name="T0">Type of the first item.</typeparam>
    /// <typeparam name="T1">Type of the second item.</typeparam>
    internal sealed class StoreManagerServerLayout<T0, T1>
    {
        /// <summary>
        /// The action.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 action;

        /// <summary>
        /// The action id.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 actionId;

        /// <summary>
        /// Initializes a new instance of the <see cref="StoreManagerServerLayout{TAction, TActionID}"/> class.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="actionId">The action id.</param>
        [System.Diagnostics.DebuggerHidden]
        public StoreManagerServerLayout(T0 action, T1 actionId)
        {
            this.action = action;
            this.actionId = actionId;
        }

        /// <summary>
        /// Gets the action.
        /// </summary>
        public T0 actionHost
        {
            get { return this.action; }
        }

        /// <summary>
        /// Gets the action id.
        /// </summary>
        public T1 index
        {
            get { return this.actionId; }
        }

        /// <summary>
        /// ToString
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("{ actionHost = ");
            sb.Append(this.action);
            sb.Append(", index = ");
            sb.Append(this.actionId);
            sb.Append(" }");
            return sb.ToString();
        }

        /// <summary>
        /// Checks equality of two TupleList items.
        /// </summary>
        /// <param name="value">The object related to the check.</param>
        /// <returns>True in case of equality.</returns>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // An instance of any other type, including one with swapped type arguments, compares
            // unequal.
            StoreManagerServerLayout<T0, T1> that = value as StoreManagerServerLayout<T0, T1>;

            // Both items use their type's default comparer, so null items compare equal to null
            // items.
            return (that != null) && EqualityComparer<T0>.Default.Equals(this.action, that.action) && EqualityComparer<T1>.Default.Equals(this.actionId, that.actionId);
        }

        /// <summary>
        /// Gets hash code of the TupleList item.
        /// </summary>
        /// <returns>Int HashCode.</returns>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Seeds and multiplies in order, so swapping action and id gives a different hash;
            // unchecked arithmetic wraps on overflow.
            int hash = 384994466;
            hash = (-1521134295 * hash) + EqualityComparer<T0>.Default.GetHashCode(this.action);
            hash = (-1521134295 * hash) + EqualityComparer<T1>.Default.GetHashCode(this.actionId);
            return hash;
        }
    }
}
