/*
 * Wraps one TimeFromTimecode as an event payload; the parameterless constructor leaves it null
 * unless a serializer sets it.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.TimecodeLib
{
    [DataContract,ProtoContract]
    public class TimecodeValueEventArgs : ValueEventArgs
    {
        public TimecodeValueEventArgs(TimeFromTimecode timecode)
        {
            m_timecode = timecode;
        }
        
        public TimecodeValueEventArgs()
        {
        }

        [DataMember, ProtoMember(1)]
        private readonly TimeFromTimecode m_timecode;
        
        public TimeFromTimecode Timecode
        {
            get { return m_timecode; }
        }
    }
}
