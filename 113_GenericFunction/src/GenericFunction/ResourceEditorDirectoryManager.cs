/*
 * Immutable generic pair whose two values are set once by the constructor and read through left
 * and right; equality, hashing and text output all use both components, so equal pairs hash alike.
 */
using System.Collections.Generic;

namespace PRIRORA.GenericFunctionLib
{
    internal sealed class ResourceEditorDirectoryManager<T0, T1>
    {
        private readonly T0 captionID;
        private readonly T1 firstAddress;

        public ResourceEditorDirectoryManager(T0 captionID, T1 firstAddress)
        {
            this.captionID = captionID;
            this.firstAddress = firstAddress;
        }

        public T0 left => captionID;
        public T1 right => firstAddress;

        /// <summary>
        /// Returns false for null or for any other type; null components count as equal to each
        /// other through the default comparer.
        /// </summary>
        public override bool Equals(object value)
        {
            var other = value as ResourceEditorDirectoryManager<T0, T1>;
            return other != null
                && EqualityComparer<T0>.Default.Equals(captionID, other.captionID)
                && EqualityComparer<T1>.Default.Equals(firstAddress, other.firstAddress);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-and-add overflow wrap instead of throwing or failing to
            // compile.
            unchecked
            {
                int hash = -674265753 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(captionID);
                return hash * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(firstAddress);
            }
        }

        public override string ToString()
        {
            // A null component prints as empty text, for example { left = 1, right =  }.
            return string.Format(null, "{{ left = {0}, right = {1} }}", captionID?.ToString(), firstAddress?.ToString());
        }
    }

}
