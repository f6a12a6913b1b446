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
        /// The parameterless constructor leaves this pointing at one static empty list shared by
        /// every instance of the same TEnum.
        /// </summary>
        [DataMember, ProtoMember(1)]
        private readonly List<TEnum> m_enumList;

        /// <summary>
        /// Exposed read-only so callers cannot change the list, which may be the shared empty
        /// instance.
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
            m_enumList = s_emptyEnumList;
        }

        public override string ToString()
        {
            return base.ToString() + " " + m_enumList.AsString();
        }

        private static readonly List<TEnum> s_emptyEnumList = new List<TEnum>();
    }
}
