/*
 * Holds an immutable pair of values that compares by value: Equals and GetHashCode both use each
 * type's default comparer, so two instances with equal components act as the same dictionary key.
 * ToString shows both components and renders null ones as empty text.
 */
namespace UIFramework.Assigner {
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Context information when generating a dictionary line for packages.
    /// </summary>
    internal sealed class PackageDictionaryLineContext<T1, T2> {
        private readonly T1 captionID;
        private readonly T2 firstAddress;

        public PackageDictionaryLineContext(T1 captionID, T2 firstAddress) {
            this.captionID = captionID;
            this.firstAddress = firstAddress;
        }

        public T1 vm
            => captionID;

        public T2 n
            => firstAddress;

        public override bool Equals(object value) {
            // The as cast gives null for any other type, including other generic arguments, so
            // Equals then returns false.
            var other = value as PackageDictionaryLineContext<T1, T2>;
            return other != null
                && EqualityComparer<T1>.Default.Equals(captionID, other.captionID)
                && EqualityComparer<T2>.Default.Equals(firstAddress, other.firstAddress);
        }

        public override int GetHashCode() {
            // Unchecked lets the multiply-and-add wrap on overflow rather than throw.
            unchecked {
                int hash = 1812331539 * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(captionID);
                return hash * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(firstAddress);
            }
        }

        public override string ToString()
            => string.Format((IFormatProvider)null, "{{ vm = {0}, n = {1} }}", captionID?.ToString(), firstAddress?.ToString());
    } // Class PackageDictionaryLineContext
} // Namespace UIFramework.Assigner
