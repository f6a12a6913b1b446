namespace AudioServer
{
    /// <summary>
    /// Immutable pair with value equality; equal pairs give equal hash codes, which makes it usable
    /// as a dictionary or set key.
    /// </summary>
    internal sealed class GroupQueue<T1, T2>
    {
        public GroupQueue(T1 curIndex, T2 curBlock)
        {
            this.curIndex = curIndex;
            this.curBlock = curBlock;
        }

        /// <summary>
        /// Only the constructor sets these, so the hash code cannot change while the pair sits in a
        /// hashed collection.
        /// </summary>
        public T1 curIndex { get; private set; }
        public T2 curBlock { get; private set; }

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
            builder.Append("{ curIndex = ");
            builder.Append(this.curIndex);
            builder.Append(", curBlock = ");
            builder.Append(this.curBlock);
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
            // Exact run-time type is already confirmed above, so this cast always succeeds.
            GroupQueue<T1, T2> rhs = (GroupQueue<T1, T2> )value;
            return System.Collections.Generic.EqualityComparer<T1>.Default.Equals(curIndex, rhs.curIndex) &&
                    System.Collections.Generic.EqualityComparer<T2>.Default.Equals(curBlock, rhs.curBlock);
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
            // Wraparound of the int is expected here; without unchecked a checked build would
            // throw on overflow.
            unchecked
            {
                int hashCode = 984602557;
                // A null value hashes to 0 through the default comparer, so null values need no
                // separate handling.
                hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.curIndex);
                hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(this.curBlock);
                return hashCode;
            }
        }
        #endregion
    }
}
