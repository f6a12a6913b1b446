using System;
using System.Collections.Generic;

namespace Effects.ViewModels
{
    /// <summary>
    /// This <see langword="sealed"/> class holds a view model together with its index.
    /// </summary>
    /// <remarks>
    /// <para><see cref="ViewModelAndIndex{T0, T1}"/></para>
    /// <para>
    /// This data type is immutable; the values provided to its constructor cannot be changed afterwards. If mutable properties or field values (of reference types) 
    /// are used as parameters to its constructor, care should be taken to ensure their value is not changed after construction.
    /// </para>
    /// This type has a structural equality implementation, meaning the <c>Object.Equals</c> method
    /// is defined to have value semantics.
    /// </remarks>
    internal sealed class ViewModelAndIndex<T0, T1>
    {
        /// <summary>
        /// Initializes this record class-structured instance.
        /// </summary>
        /// <param name="captionID">The first parameter.</param>
        /// <param name="firstAddress">The second parameter.</param>
        public ViewModelAndIndex(T0 captionID, T1 firstAddress)
        {
            // Both values are stored exactly as given and may be null, because equality and
            // hashing go through EqualityComparer defaults. If vm is a mutable reference type
            // whose Equals or GetHashCode depends on its state, changing it after construction
            // will change this pair's hash as well. A pair stored in a hashed collection would
            // then no longer be found.
            vm = captionID;
            // Equality compares i by value through its type's default comparer. Two pairs holding
            // the same vm at different indexes are therefore not equal and hash as separate keys.
            i = firstAddress;
        }

        /// <summary>
        /// Request an assigned response for this instances "vm" parameter.
        /// </summary>
        /// <value>The assigned data.</value>
        public T0 vm { get; }

        /// <summary>
        /// Request an assigned response for this instances "i" parameter.
        /// </summary>
        /// <value>The assigned data.</value>
        public T1 i { get; }

        /// <override>
        /// Returns a value that indicates whether this instance is equal to a specified object.
        /// </override>
        public override bool Equals(object value) => value is ViewModelAndIndex<T0, T1> em && EqualityComparer<T0>.Default.Equals(vm, em.vm) && EqualityComparer<T1>.Default.Equals(i, em.i);

        /// <override>
        /// Returns the hash code for this instance.
        /// </override>
        public override int GetHashCode() => (unchecked(1634315158 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(vm)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(i);

        /// <override>
        /// Returns a string representation of the value of this instance.
        /// </override>
        public override string ToString() => $"{{ vm = {vm}, i = {i} }}";
    }
}
