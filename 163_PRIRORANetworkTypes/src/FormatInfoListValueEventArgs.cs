/*
 * Carries a list of FormatInfo values as a serialisable ValueEventArgs. It copies on construction
 * and on every read, so callers never hold the stored list itself.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract, DataContract]
    public class FormatInfoListValueEventArgs : ValueEventArgs
    {
        [ProtoMember(1), DataMember]
        readonly List<FormatInfo> m_formatInfos;

        public FormatInfoListValueEventArgs(IEnumerable<FormatInfo> formatInfos)
        {
            // Takes a copy of the incoming sequence, so the caller's collection and this object
            // stay independent; passing null makes the List constructor throw.
            m_formatInfos = new List<FormatInfo>(formatInfos);
        }

        public FormatInfoListValueEventArgs()
        {
            m_formatInfos = new List<FormatInfo>();
        }

        /// <summary>
        /// A new list is built on every access, so changes to the returned list are not written
        /// back.
        /// </summary>
        public List<FormatInfo> FormatInfos => new List<FormatInfo>(m_formatInfos);

        public override string ToString()
        {
            return base.ToString() + " " + FormatInfos;
        }
    }
}
