/*
 * Carries a real value together with an ordered list of custom strings, and shows the list's last
 * entry in place of the value when that entry is non-empty. Equality and hashing combine the list,
 * compared element by element, with the base class's own comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.NetworkTypes
{
    [DataContract, ProtoContract, Serializable]
    public class CustomStringsListRealValueEventArgs : RealValueEventArgs
    {
        /// <summary>
        /// Serialized under tag 1 of this class's contract; the setter is private, so only the
        /// constructor and deserialization assign it.
        /// </summary>
        [DataMember, ProtoMember(1)]
        public IReadOnlyList<string> CustomStringsList { get; private set; }

        public CustomStringsListRealValueEventArgs(double realValue, IReadOnlyList<string> customStringsList) : base(realValue)
        {
            CustomStringsList = customStringsList;
        }

        public CustomStringsListRealValueEventArgs()
        {

        }

        public override string ToString()
        {
            return base.ToString() + ToDisplayString();
        }

        /// <summary>
        /// Example: ["A", "B"] shows B; a null or empty list, or a last entry that is null or empty
        /// such as ["A", ""], falls back to the base display string.
        /// </summary>
        public override string ToDisplayString()
        {
            var result = CustomStringsList != null && CustomStringsList.Count > 0
                ? CustomStringsList[CustomStringsList.Count - 1]
                : null;

            return string.IsNullOrEmpty(result) ? base.ToDisplayString() : result ?? "";
        }

        public bool Equals(CustomStringsListRealValueEventArgs other)
        {
            if (other == null)
                return false;

            if (other.GetType() != GetType())
                return false;

            // A null list is equal only to another null list.
            return (CustomStringsList == other.CustomStringsList ||
                    (CustomStringsList != null && other.CustomStringsList != null &&
                     CustomStringsList.SequenceEqual(other.CustomStringsList))) &&
                   base.Equals(other);
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;

            return Equals(obj as CustomStringsListRealValueEventArgs);
        }

        public override int GetHashCode()
        {
            return CustomStringsList.GetHashCodeOfEnumerable() ^ base.GetHashCode();
        }
    }
}
