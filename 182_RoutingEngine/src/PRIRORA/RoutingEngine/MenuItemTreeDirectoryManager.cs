/*
 * An immutable pair of two values with value equality, so two pairs with equal first and second
 * values are interchangeable as keys or in comparisons. destLeg returns the first value and
 * sourceLegs the second.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    sealed class MenuItemTreeDirectoryManager<T0, T1>
    {
        private readonly T0 first;
        private readonly T1 second;

        public MenuItemTreeDirectoryManager(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }
        public T0 destLeg { get=>first; }
        public T1 sourceLegs { get=>second; }

        /// <summary>
        /// Equality requires the same closed generic type and compares each field with its default
        /// comparer, so null fields compare equal.
        /// </summary>
        public override bool Equals(object value) =>
            value is MenuItemTreeDirectoryManager<T0, T1> other &&
            EqualityComparer<T0>.Default.Equals(first, other.first) &&
            EqualityComparer<T1>.Default.Equals(second, other.second);
        /// <summary>
        /// Hashes both fields with the comparers Equals uses, so equal pairs always hash alike.
        /// </summary>
        public override int GetHashCode() =>
            (unchecked(-88786782 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + 
            EqualityComparer<T1>.Default.GetHashCode(second));
        public override string ToString() => 
            $"{{ destLeg = {first}, sourceLegs = {second} }}";
    }
}
