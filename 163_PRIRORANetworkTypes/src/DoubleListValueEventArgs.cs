/*
 * Carries a list of doubles as a value payload that both DataContract and protobuf can serialize,
 * with equality, hashing and text output based on the list's elements.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    [DataContract, ProtoContract]
    public class DoubleListValueEventArgs : ValueEventArgs 
    {
        public DoubleListValueEventArgs(List<double> doubleListValue)
        {
            DoubleListValue = doubleListValue;
        }

        /// <summary>
        /// The parameterless constructor starts with an empty list rather than null.
        /// </summary>
        public DoubleListValueEventArgs()
        {
            DoubleListValue = new List<double>();
        }

        [DataMember, ProtoMember(1)]
        public List<double> DoubleListValue { get; set; }
        
        protected bool Equals(DoubleListValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }

            if (other == this)
            {
                return true;
            }

            if (other.GetType() != GetType())
            {
                return false;
            }

            // If either list is null, the two are equal only when both lists are null.
            if (other.DoubleListValue == null || DoubleListValue == null)
            {
                return other.DoubleListValue == DoubleListValue;
            }

            if (other.DoubleListValue.Count != DoubleListValue.Count)
            {
                return false;
            }

            // After the count check, elements are compared in order with double.Equals, so two NaN
            // entries count as equal; for example [1.0, NaN] equals [1.0, NaN].
            return !DoubleListValue.Where((t, i) => !t.Equals(other.DoubleListValue[i])).Any();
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
            // A null list is shown as the base text plus " (null list)" instead of the elements.
            return DoubleListValue == null ? base.ToString() + " (null list)" : base.ToString() + " " + DoubleListValue.AsString();
        }

    }
}
