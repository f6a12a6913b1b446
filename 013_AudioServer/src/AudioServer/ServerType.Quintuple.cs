namespace AudioServer
{
    /// <summary>
    /// Immutable five-value holder whose equality, hashing and text form all cover every value in
    /// constructor order.
    /// </summary>
    internal sealed class ServerType<T1, T2, T3, T4, T5>
    {
        public ServerType(T1 forwardingFunctionName, T2 forwardingFunctionRegular, T3 forwardingFunctionRegularity,
            T4 forwardedFunctionIDs, T5 displayAs)
        {
            ForwardingFunctionName = forwardingFunctionName;
            ForwardingFunctionRegular = forwardingFunctionRegular;
            ForwardingFunctionRegularity = forwardingFunctionRegularity;
            ForwardedFunctionIDs = forwardedFunctionIDs;
            DisplayAs = displayAs;
        }

        /// <summary>
        /// Only the constructor assigns these, so an instance used as a key keeps the same hash
        /// code for as long as it lives.
        /// </summary>
        public T1 ForwardingFunctionName { get; private set; }
        public T2 ForwardingFunctionRegular { get; private set; }
        public T3 ForwardingFunctionRegularity { get; private set; }
        public T4 ForwardedFunctionIDs { get; private set; }
        public T5 DisplayAs { get; private set; }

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
            builder.Append("{ ForwardingFunctionName = ");
            builder.Append(this.ForwardingFunctionName);
            builder.Append(", ForwardingFunctionRegular = ");
            builder.Append(this.ForwardingFunctionRegular);
            builder.Append(", ForwardingFunctionRegularity = ");
            builder.Append(this.ForwardingFunctionRegularity);
            builder.Append(", ForwardedFunctionIDs = ");
            // StringBuilder Append of a null value adds nothing, so a null shows as an empty gap
            // after the equals sign.
            builder.Append(this.ForwardedFunctionIDs);
            builder.Append(", DisplayAs = ");
            builder.Append(this.DisplayAs);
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
            // Safe to cast because the exact run-time type was checked above; a subtype or a
            // different generic instantiation returns false first.
            ServerType<T1, T2, T3, T4, T5> rhs = (ServerType<T1, T2, T3, T4, T5> )value;
            // Comparison stops at the first unequal value; a value whose type overrides no Equals
            // is compared by reference, so equal-looking collections can differ.
            return System.Collections.Generic.EqualityComparer<T1>.Default.Equals(ForwardingFunctionName, rhs.ForwardingFunctionName) &&
                    System.Collections.Generic.EqualityComparer<T2>.Default.Equals(ForwardingFunctionRegular, rhs.ForwardingFunctionRegular) &&
                    System.Collections.Generic.EqualityComparer<T3>.Default.Equals(ForwardingFunctionRegularity, rhs.ForwardingFunctionRegularity) &&
                    System.Collections.Generic.EqualityComparer<T4>.Default.Equals(ForwardedFunctionIDs, rhs.ForwardedFunctionIDs) &&
                    System.Collections.Generic.EqualityComparer<T5>.Default.Equals(DisplayAs, rhs.DisplayAs);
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
            // Wraparound is intended: with five values the running product overflows int quickly,
            // and checked arithmetic would throw.
            unchecked
            {
                int hashCode = -1413108738;
                // Order of these lines is part of the hash: reordering them changes every hash
                // code but never breaks Equals agreement, because equal instances still get equal
                // codes.
                hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(ForwardingFunctionName);
                hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(ForwardingFunctionRegular);
                hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T3>.Default.GetHashCode(ForwardingFunctionRegularity);
                hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T4>.Default.GetHashCode(ForwardedFunctionIDs);
                hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T5>.Default.GetHashCode(DisplayAs);
                return hashCode;
            }
        }
        #endregion
    }
}
