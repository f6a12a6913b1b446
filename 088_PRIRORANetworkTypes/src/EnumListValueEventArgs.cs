using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Represents a list of enumerations
    /// </summary>
    [DataContract, ProtoContract, Serializable]
    public class EnumListValueEventArgs<TEnum> : ValueEventArgs
        where TEnum: struct, Enum
    {
        /// <summary>
        /// The parameterless constructor leaves this pointing at a new empty list owned by this
        /// instance.
        /// </summary>
        [DataMember, ProtoMember(1)]
        private readonly List<TEnum> m_enumList;

        /// <summary>
        /// Exposed read-only so callers cannot change the list.
        /// </summary>
        public IReadOnlyList<TEnum> EnumList
        {
            get { return m_enumList; }
        }

        public EnumListValueEventArgs(List<TEnum> enumList)
        {
            m_enumList = enumList;
        }

        public EnumListValueEventArgs()
        {
            m_enumList = new List<TEnum>();
        }

        public override string ToString()
        {
            return base.ToString() + " " + m_enumList.AsString();
        }
    }
}
