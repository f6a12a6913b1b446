namespace AudioServer
{
    /// <summary>
    /// Immutable pair used as a key or lookup result; two pairs match when both values are equal
    /// under their default comparers.
    /// </summary>
    internal sealed class ServerToken<T1, T2>
    {
        public ServerToken(T1 slave, T2 index)
        {
            this.slave = slave;
            this.index = index;
        }

        /// <summary>
        /// Private setters keep the pair fixed after construction, which any hashed collection
        /// holding it relies on.
        /// </summary>
        public T1 slave { get; private set; }
        public T2 index { get; private set; }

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
            builder.Append("{ slave = ");
            builder.Append(this.slave);
            builder.Append(", index = ");
            builder.Append(this.index);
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
            // Cannot throw: the type check above guarantees value is exactly this closed generic
            // type.
            ServerToken<T1, T2> rhs = (ServerToken<T1, T2> )value;
            return System.Collections.Generic.EqualityComparer<T1>.Default.Equals(slave, rhs.slave) &&
                    System.Collections.Generic.EqualityComparer<T2>.Default.Equals(index, rhs.index);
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
            // Unchecked keeps the hash calculation from throwing on overflow when arithmetic
            // checking is on for the build.
            unchecked
            {
                int hashCode = -947711088;
                // Multiplying before adding makes order matter, so a pair with its values swapped
                // usually hashes differently.
                hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(slave);
                hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(index);
                return hashCode;
            }
        }
        #endregion
    }
}
