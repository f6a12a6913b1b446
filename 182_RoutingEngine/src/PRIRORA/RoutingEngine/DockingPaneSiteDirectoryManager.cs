/*
 * An immutable pair of two values with value equality, so it can serve as a dictionary or set key
 * or be compared by content. Its two read-only properties return the constructor arguments
 * unchanged.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    sealed class DockingPaneSiteDirectoryManager<T0, T1>
    {
        private readonly T0 first;
        private readonly T1 second;

        public DockingPaneSiteDirectoryManager(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }
        public T0 objectToAssign { get=>first; }
        public T1 terminalSlotNumber { get=>second; }

        /// <summary>
        /// Only an instance of this exact closed generic type can be equal; each field is compared
        /// with its type's default comparer, so two null fields count as equal.
        /// </summary>
        public override bool Equals(object value) =>
            value is DockingPaneSiteDirectoryManager<T0, T1> other &&
            EqualityComparer<T0>.Default.Equals(first, other.first) &&
            EqualityComparer<T1>.Default.Equals(second, other.second);
        /// <summary>
        /// Both fields are hashed with the same default comparers that Equals uses, so equal pairs
        /// always give equal hashes.
        /// </summary>
        public override int GetHashCode() =>
            (unchecked(1119516480 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + 
            EqualityComparer<T1>.Default.GetHashCode(second));
        public override string ToString() => 
            $"{{ objectToAssign = {first}, terminalSlotNumber = {second} }}";
    }
}
