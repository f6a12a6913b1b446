/*
 * Carries a dictionary from integer keys to float values as an event value, serialized under tag 1
 * and rendered as braces around key=value pairs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Event type containing a dictionary of integer keys to float values
    /// </summary>
    [DataContract, ProtoContract, Serializable]
    public class IntFloatDictionaryValueEventArgs : ValueEventArgs
    {
        [DataMember, ProtoMember(1)]
        private Dictionary<int, float> m_intFloatDictionaryValue;

        /// <summary>
        /// Returns the stored dictionary itself, so callers can change its contents even though
        /// only the class can replace it.
        /// </summary>
        public Dictionary<int, float> IntFloatDictionaryValue
        {
            get { return m_intFloatDictionaryValue; }
            private set { m_intFloatDictionaryValue = value; }
        }

        public IntFloatDictionaryValueEventArgs(Dictionary<int, float> intFloatDictionaryValue)
        {
            IntFloatDictionaryValue = intFloatDictionaryValue;
        }

        public IntFloatDictionaryValueEventArgs()
        {
            m_intFloatDictionaryValue = new Dictionary<int, float>();
        }

        public override string ToString()
        {
            // The base class's text is left out. Keys 1 and 2 mapping to 0.5 and 3 give
            // {1=0.5,2=3}, and invariant culture fixes the decimal point.
            return "{" +
                   string.Join(",", m_intFloatDictionaryValue
                   .Select(kv => kv.Key.ToString(CultureInfo.InvariantCulture) + "=" + kv.Value.ToString(CultureInfo.InvariantCulture)).ToArray()) +
                   "}";
        }
    }
}
