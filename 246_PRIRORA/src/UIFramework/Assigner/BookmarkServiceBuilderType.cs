/*
 * Immutable generic pair of two read-only values with value-based equality and a readable
 * ToString. Equals succeeds only for an instance of the same closed generic type whose two members
 * match under their default equality comparers. GetHashCode mixes both members' hashes into a
 * seed, so equal pairs hash alike.
 */
namespace UIFramework.Assigner
{
    internal sealed class BookmarkServiceBuilderType<T0, T1>
    {
        public BookmarkServiceBuilderType(T0 vm, T1 n)
        {
            this.vm = vm;
            this.n = n;
        }

        public T0 vm { get; }

        public T1 n { get; }

        public override string ToString()
            => $"{{ vm = {vm}, n = {n} }}";

        #region Equality

        /// <summary>
        /// Determines whether this instance equals a specified object.
        /// </summary>
        public override bool Equals(object value)
        {
            // A null argument or a different type fails the pattern match and returns false. Two
            // null members count as equal.
            return value is BookmarkServiceBuilderType<T0, T1> obj
                && global::System.Collections.Generic.EqualityComparer<T0>.Default.Equals(vm, obj.vm)
                && global::System.Collections.Generic.EqualityComparer<T1>.Default.Equals(n, obj.n)
            ;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        public override int GetHashCode()
        {
            // Unchecked lets the multiply-and-add wrap around on overflow instead of throwing when
            // the project builds with overflow checking.
            unchecked
            {
                var hash = 417627815;
                // Each step multiplies the running hash by the constant before adding the member's
                // hash, so swapping vm and n usually gives a different result.
                hash = (-1521134295 * hash) + global::System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(vm);
                hash = (-1521134295 * hash) + global::System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(n);
                return hash;
            }
        }
        #endregion
    }
}
