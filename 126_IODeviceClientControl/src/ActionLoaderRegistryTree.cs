namespace IODevice.ClientControl
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;

    /// <summary>
    /// A simple tuple container of a classification registry tree and an action for handlng requests or replies
    /// </summary>
    /// <typeparam name="T0">An object type, satisfying <c>class</c>.</typeparam>
    /// <typeparam name="T1">An object type, satisfying <c>class</c>.</typeparam>
    internal sealed class ActionLoaderRegistryTree<T0, T1>
    {
        #region Private Fields
        /// <summary>
        /// Hidden in the debugger so only the read-only properties appear, not each value twice.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 classificationValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 handlerValue;
        #endregion Private Fields

        #region Public Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionLoaderRegistryTree{T0, T1}"/> class.
        /// </summary>
        /// <param name="classification">The <typeparamref name="T0"/> tuple item.</param>
        /// <param name="handler">The <typeparamref name="T1"/> tuple item.</param>
        [DebuggerHidden]
        public ActionLoaderRegistryTree(T0 classification, T1 handler)
        {
            // Items are stored as given, null included, and the tuple never changes after
            // construction.
            this.classificationValue = classification;
            this.handlerValue = handler;
        }
        #endregion Public Constructors

        #region Public Properties
        /// <summary>
        /// The <typeparamref name="T0"/> object instance for the tuple item.
        /// </summary>
        public T0 classification
        {
            get { return this.classificationValue; }
        }

        /// <summary>
        /// The <typeparamref name="T1"/> object instance for the tuple item.
        /// </summary>
        public T1 handler
        {
            get { return this.handlerValue; }
        }
        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// Returns a string that represents this tuple.
        /// </summary>
        /// <returns>The textual form of both tuple items.</returns>
        [DebuggerHidden]
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("{ classification = ");
            // The object cast selects Append(object), and a null item appends nothing, giving for
            // example "{ classification = , handler = X }".
            builder.Append((object)this.classificationValue);
            builder.Append(", handler = ");
            builder.Append((object)this.handlerValue);
            builder.Append(" }");
            return builder.ToString();
        }

        /// <summary>
        /// Determines whether the specified object holds equal tuple items.
        /// </summary>
        /// <param name="value">The object to compare with.</param>
        /// <returns><c>true</c> if both items are equal; otherwise <c>false</c>.</returns>
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // A null argument or a tuple with other type arguments fails the cast and yields
            // false. Two null items of the same position count as equal.
            var other = value as ActionLoaderRegistryTree<T0, T1>;
            return other != null
                && EqualityComparer<T0>.Default.Equals(this.classificationValue, other.classificationValue)
                && EqualityComparer<T1>.Default.Equals(this.handlerValue, other.handlerValue);
        }

        /// <summary>
        /// Returns a hash code combined from both tuple items.
        /// </summary>
        /// <returns>The hash code.</returns>
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Equal tuples get equal hashes because both items go through the same default
            // comparers that Equals uses. The multiplications can exceed the int range and depend
            // on the default unchecked context; under checked arithmetic they would throw
            // OverflowException.
            int hash = -1170068214;
            hash = (-1521134295 * hash) + EqualityComparer<T0>.Default.GetHashCode(this.classificationValue);
            hash = (-1521134295 * hash) + EqualityComparer<T1>.Default.GetHashCode(this.handlerValue);
            return hash;
        }
        #endregion Public Methods
    }
}
