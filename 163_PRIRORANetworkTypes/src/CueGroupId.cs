using System;
using ProtoBuf;
using System.Runtime.Serialization;
using System.Globalization;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Struct wrapper around the group number. The default value holds 0, which equals NoGroupId,
    /// so an unset or unserialised group means "no group".
    /// </summary>
    [ProtoContract()]
    [DataContract]
    public struct CueGroupId
    {
        #region Variables

        [DataMember, ProtoMember(01)]
        private Int32 m_groupId;

        /// <summary>
        /// Groups in use run from MinGroupId to MaxGroupId, inclusive. The constructor does not
        /// check this range.
        /// </summary>
        public static readonly Int32 NoGroupId = 0;
        public static readonly Int32 MinGroupId = 1;
        public static readonly Int32 MaxGroupId = 10;

        #endregion

        #region Construction

        public CueGroupId(Int32 initVal)
        {
            this.m_groupId = initVal;
        }

        #endregion

        #region Properties

        /// <summary>
        /// This is the integral ID of the group that this 
        /// cue belongs to.
        /// CueGroupId.NoGroupID means that this cue isn't
        /// in any group
        /// </summary>
        public Int32 GroupId { get { return m_groupId; } }

        /// <summary>
        /// Tells us if this cue id is a member of any group.
        /// </summary>
        public Boolean InGroup { get { return (m_groupId != CueGroupId.NoGroupId); } }

        #endregion

        #region Methods

        /// <summary>
        /// Uses the invariant culture so the text does not change with the console's regional
        /// settings.
        /// </summary>
        public override String ToString()
        {
            return m_groupId.ToString(CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
