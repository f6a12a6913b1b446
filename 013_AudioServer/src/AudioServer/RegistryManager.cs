namespace AudioServer
{
    /// <summary>
    /// Immutable value holder: equality and hashing cover all three values, so two instances built
    /// from equal values match as dictionary keys.
    /// </summary>
    internal sealed class RegistryManager<T1, T2, T3>
    {
        public RegistryManager(T1 curRegular, T2 curPath, T3 curEnabled)
        {
            this.curRegular = curRegular;
            this.curPath = curPath;
            this.curEnabled = curEnabled;
        }

        /// <summary>
        /// Setters are private and only the constructor assigns, so the hash code stays fixed while
        /// an instance sits in a hashed collection.
        /// </summary>
        public T1 curRegular { get; private set; }
        public T2 curPath { get; private set; }
        public T3 curEnabled { get; private set; }

        #region ToString
        /// <summary>
        /// Returns a String that represents the current object.
        /// </summary>
        /// <returns>
        /// A String that represents the current object.
        /// </returns>
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append("{ curRegular = ");
            builder.Append(this.curRegular);
            builder.Append(", curPath = ");
            builder.Append(this.curPath);
            builder.Append(", curEnabled = ");
            builder.Append(this.curEnabled);
            builder.Append(" }");
            return builder.ToString();
        }
        #endregion

        #region Equals
        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="value">The object to compare with the current object. </param>
        public override bool Equals(object value)
        {
            // Check for null values and compare run-time types.
            if (value == null || this.GetType() != value.GetType())
                return false;
            // The cast cannot fail because the run-time type check above already rejected any
            // other type, including other generic instantiations.
            RegistryManager<T1, T2, T3> rhs = (RegistryManager<T1, T2, T3> )value;
            // EqualityComparer Default treats two nulls as equal and a null against a non-null as
            // unequal, so null values never throw here.
            return System.Collections.Generic.EqualityComparer<T1>.Default.Equals(curRegular, rhs.curRegular) &&
                    System.Collections.Generic.EqualityComparer<T2>.Default.Equals(curPath, rhs.curPath) &&
                    System.Collections.Generic.EqualityComparer<T3>.Default.Equals(curEnabled, rhs.curEnabled);
        }
        #endregion

        #region GetHashCode
        /// <summary>
        /// Returns a hash code for the current object.
        /// </summary>
        /// <returns>
        /// A hash code for the current object.
        /// </returns>
        public override int GetHashCode()
        {
            // Unchecked lets the multiply and add wrap around on overflow instead of throwing when
            // the build checks arithmetic.
            unchecked
            {
                int hashCode = -1942660512;
                // Each step multiplies the running hash before adding the next value, so swapping
                // two values changes the result; the comparer returns 0 for a null value.
                hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.curRegular);
                hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(this.curPath);
                hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T3>.Default.GetHashCode(this.curEnabled);
                return hashCode;
            }
        }
        #endregion
    }
}
