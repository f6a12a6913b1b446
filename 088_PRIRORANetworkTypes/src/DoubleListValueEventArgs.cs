/*
 * Holds a list of doubles as a value event argument, serialized through the public property with
 * its private setter. Equality needs the exact runtime type and the same elements in the same
 * order, using double.Equals, so NaN matches NaN. Two null lists count as equal, and a null list
 * never equals a non-null one.
 */
using System.Collections.Generic;
using System.Linq;

using ProtoBuf;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class DoubleListValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Stores the caller's list itself; it may be null, which Equals and ToString handle.
        /// </summary>
        public DoubleListValueEventArgs(List<double> doubleListValue)
        {
            DoubleListValue = doubleListValue;
        }

        public DoubleListValueEventArgs()
        {
            DoubleListValue = new List<double>();
        }

        [DataMember]
        [ProtoMember(1)]
        public List<double> DoubleListValue { get; private set; }

        protected bool Equals(DoubleListValueEventArgs other)
        {
            if (other == null)
                return false;

            if (other == this)
                return true;

            if (other.GetType() != GetType())
                return false;

            // If either list is null, they are equal only when both are.
            if (other.DoubleListValue == null || DoubleListValue == null)
                return other.DoubleListValue == DoubleListValue;

            if (other.DoubleListValue.Count != DoubleListValue.Count)
                return false;

            return !DoubleListValue.Where(
                (t, i) => !t.Equals(other.DoubleListValue[i])
            ).Any();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DoubleListValueEventArgs);
        }

        public override int GetHashCode()
        {
            return DoubleListValue.GetHashCodeOfEnumerable();
        }

        public override string ToString()
        {
            if (DoubleListValue == null)
                return base.ToString() + " (null list)";

            return base.ToString() + " " + DoubleListValue.AsString();
        }
    }
}
