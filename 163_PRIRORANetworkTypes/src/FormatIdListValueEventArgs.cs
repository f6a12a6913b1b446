/*
 * Carries a list of FormatId values as a serialisable ValueEventArgs. It copies the list on the
 * way in and on the way out, so the stored list is never shared with callers.
 */
namespace PRIRORA.NetworkTypes
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using ProtoBuf;

    [ProtoContract, DataContract]
    public class FormatIdListValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)] 
        private readonly List<FormatId> m_formatIds;

        public FormatIdListValueEventArgs(IEnumerable<FormatId> formatIds)
        {
            // Copies the sequence into a new list, so later changes to the caller's collection are
            // not seen here; a null sequence makes the List constructor throw.
            m_formatIds = new List<FormatId>(formatIds);
        }

        public FormatIdListValueEventArgs()
        {
            // Starts with an empty list rather than null, so FormatIds always has a list to copy.
            m_formatIds = new List<FormatId>();
        }

        /// <summary>
        /// Each read returns a new copy, so adding to or removing from the result never changes the
        /// stored list.
        /// </summary>
        public List<FormatId> FormatIds => new List<FormatId>(m_formatIds);

        public override string ToString()
        {
            return base.ToString() + " " + FormatIds;
        }
    }
}
