/*
 * Wraps one TimeFromTimecode in a readonly field that is serialized under tag 1 and exposed
 * through Timecode.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace  PRIRORA.NetworkTypes.TimecodeLib
{
	[DataContract]
    [ProtoContract]
	public class TimecodeValueEventArgs : ValueEventArgs
	{
	    [DataMember]
	    [ProtoMember(1)]
	    readonly TimeFromTimecode m_timecode;

		public TimecodeValueEventArgs(TimeFromTimecode timecode)
		{
			m_timecode = timecode;
		}

		public TimecodeValueEventArgs()
		{
		}

	    public TimeFromTimecode Timecode => m_timecode;
	}
}
