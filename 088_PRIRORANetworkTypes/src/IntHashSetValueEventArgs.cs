/*
 * Carries a set of integers as an event value. The set is exposed directly for reading and
 * changing, and is printed either through the AsString helper or as space-separated numbers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Event type containing a set of integers
    /// </summary>
    [DataContract, ProtoContract, Serializable]
    public class IntHashSetValueEventArgs : ValueEventArgs
    {
        [DataMember, ProtoMember(1)]
        private HashSet<int> m_intHashSetValue;

        public HashSet<int> IntHashSetValue
        {
            get { return m_intHashSetValue; }
        }

        public IntHashSetValueEventArgs(HashSet<int> intHashSetValue)
        {
            m_intHashSetValue = intHashSetValue;
        }

        public IntHashSetValueEventArgs()
        {
            // Starts empty so both string methods have a set to enumerate after default
            // construction.
            m_intHashSetValue = new HashSet<int>();
        }

        public override string ToString()
        {
            return base.ToString() + " " + IntHashSetValue.AsString();
        }

        public override string ToDisplayString()
        {
            // Each number is followed by a space, so {3, 5} gives 3 5 with a trailing space, and
            // an empty set gives an empty string; order follows the set's enumeration.
            StringBuilder builder = new StringBuilder();

            foreach (var item in m_intHashSetValue)
            {
                builder.Append(item).Append(" ");
            }

            return builder.ToString();
        }
    }
}
