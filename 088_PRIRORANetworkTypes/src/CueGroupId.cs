/*
 * Wraps a cue's group number in a serializable value type, where 0 means no group; since struct
 * fields start at zero, default(CueGroupId) is not in any group.
 */
using System.Runtime.Serialization;
using System.Globalization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract, ProtoContract]
    public struct CueGroupId
    {
        public static readonly int NoGroupId = 0;
        public static readonly int MinGroupId = 1;
        public static readonly int MaxGroupId = 10;

        [DataMember, ProtoMember(1)]
        private int m_groupId;

        public int GroupId => m_groupId;
        public bool InGroup => m_groupId != NoGroupId;

        /// <summary>
        /// Stores any int as given, so the MinGroupId to MaxGroupId bounds are not checked here.
        /// </summary>
        public CueGroupId(int initVal)
        {
            m_groupId = initVal;
        }

        public override string ToString()
        {
            return m_groupId.ToString(CultureInfo.InvariantCulture);
        }
    }
}
