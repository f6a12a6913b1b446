using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DspIO
{
    /// <summary>
    /// Fields are readonly and set only in the constructor, so an instance never changes after
    /// creation and is usable as a dictionary key.
    /// </summary>
    internal sealed class DatabaseProvider<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 queryID;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 activeFont;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseProvider{T0, T1}" /> class.
        /// </summary>
        /// <param name="queryID">The dest.</param>
        /// <param name="activeFont">The routes.</param>
        [System.Diagnostics.DebuggerHidden]
        public DatabaseProvider(T0 queryID, T1 activeFont)
        {
            this.queryID = queryID;
            this.activeFont = activeFont;
        }

        public T0 dest
        {
            get
            {
                return this.queryID;
            }
        }

        public T1 routes
        {
            get
            {
                return this.activeFont;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{ dest = ");
            // Append(object) writes nothing for a null field, giving text such as "{ dest = ,
            // routes =  }".
            sb.Append(this.queryID);
            sb.Append(", routes = ");
            sb.Append(this.activeFont);
            sb.Append(" }");
            return sb.ToString();
        }

        /// <summary>
        /// Determines whether the specified object is equal to this instance.
        /// </summary>
        /// <param name="value">The object to compare with the current object.</param>
        /// <returns>
        ///   <c>true</c> if the specified object is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The "as" cast yields null for null or for any other type, including a
            // DatabaseProvider with different type arguments, so Equals returns false for those.
            DatabaseProvider<T0, T1> that = value as DatabaseProvider<T0, T1>;
            // Default comparers tolerate null fields, so two instances whose dest and routes are
            // both null compare equal.
            return (that != null) && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.queryID, that.queryID)
                    && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.activeFont, that.activeFont);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Must stay consistent with Equals: it uses the same two fields through the same
            // default comparers, so equal instances always hash alike.
            int hash = -276619876;
            // Each field is folded in by multiplying the running hash and adding; overflow wraps
            // silently under unchecked arithmetic, which is the default, so large values never
            // throw.
            hash = -1521134295 * hash + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.queryID);
            hash = -1521134295 * hash + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.activeFont);
            return hash;
        }

    }
}
