/*
 * Carries a list of integers as an event value, offered both as a read-only view and as the
 * underlying List, which are the same object. Equality requires the same runtime type and the same
 * elements in the same order. The hash is taken from the elements alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Event type containing a list of integer values
    /// </summary>
    [DataContract, ProtoContract, Serializable]
    [ProtoInclude(100, typeof(RegularityIntListValueEventArgs))]
    public class IntListValueEventArgs : ValueEventArgs
    {
        [DataMember, ProtoMember(1)]
        private List<int> m_IntListValue;

        public IReadOnlyList<int> IntListValue
        {
            get { return m_IntListValue; }
        }

        /// <summary>
        /// Returns the same list as IntListValue, so changes made through it show through both.
        /// </summary>
        public List<int> IntListValueAsList
        {
            get { return m_IntListValue; }
        }

        public IntListValueEventArgs(List<int> intListValue)
        {
            m_IntListValue = intListValue;
        }

        public IntListValueEventArgs()
        {
            m_IntListValue = new List<int>();
        }

        public override string ToString()
        {
            return base.ToString() + @": " + IntListValue.AsString();
        }

        /// <summary>
        /// Example: [4, 1, 4] gives 4 1 4 with a trailing space.
        /// </summary>
        public override string ToDisplayString()
        {
            StringBuilder builder = new StringBuilder();

            foreach (var item in IntListValue)
            {
                builder.Append(item).Append(" ");
            }

            return builder.ToString();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IntListValueEventArgs);
        }

        protected bool Equals(IntListValueEventArgs other)
        {
            if (other == null)
                return false;

            // Optimization for a common success case.
            if (Object.ReferenceEquals(this, other))
            {
                return true;
            }

            // If run-time types are not exactly the same, return false.
            if (other.GetType() != this.GetType())
            {
                return false;
            }

            //Action - Do actual comparison
            if (other.IntListValue.Count != this.IntListValue.Count)
                return false;

            // The lengths already match here, so SequenceEqual decides on order and values: [1, 2]
            // and [2, 1] differ.
            bool thisRowEquals = this.IntListValue.SequenceEqual(other.IntListValue);

            return thisRowEquals;
        }

        public override int GetHashCode()
        {
            // Uses only the elements, so equal lists hash alike; the base class adds nothing to
            // the hash.
            return IntListValue.GetHashCodeOfEnumerable();
        }
    }
}
