/*
 * Reports the index of the selected item as the value. Unlike the string-list value, it carries no
 * strings. Display text is the index in invariant culture. Equality and hashing compare only the
 * index and require the exact same runtime type.
 */
using System;
using ProtoBuf;
using System.Globalization;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    // This seems somewhat like StringListValueEventArgs,
    // except that results are not expected to be a copy of a
    // previously sent Prepare...  this time it's just the
    // index.
    [DataContract]
    [ProtoContract]
    public class SelectableItemListValueEventArgs : ValueEventArgs
    {
        public SelectableItemListValueEventArgs()
        {
        }

        /// <summary>
        /// The index has no range check here, so negative or out-of-range values pass through.
        /// </summary>
        public SelectableItemListValueEventArgs(int selectedIndex)
        {
            SelectedStringIndex = selectedIndex;
        }

        /// <summary>
        /// The private setter leaves the index fixed after construction.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public int SelectedStringIndex { get; private set; }

        public override string ToString()
        {
            return base.ToString() + " " + SelectedStringIndex.ToString();
        }

        /// <summary>
        /// Invariant culture keeps the digits the same whatever the current culture is.
        /// </summary>
        public override string ToDisplayString()
        {
            return SelectedStringIndex.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Requires the exact runtime type, so a derived instance with the same index compares
        /// unequal.
        /// </summary>
        public bool Equals(SelectableItemListValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }

            if (other.GetType() != GetType())
            {
                return false;
            }

            return SelectedStringIndex.Equals(other.SelectedStringIndex);
        }

        /// <summary>
        /// Checks reference identity first. A null or non-matching object becomes null through the
        /// as cast and then gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            return Equals(obj as SelectableItemListValueEventArgs);
        }

        /// <summary>
        /// Hashes only the index, which matches what Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return SelectedStringIndex.GetHashCode();
        }
    }
}
