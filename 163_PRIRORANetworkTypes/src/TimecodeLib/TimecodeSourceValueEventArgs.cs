/*
 * Pairs one TimecodeSource with an eFrameRate value of valid frame rates. The source is fixed
 * after construction, while ValidFrameRates stays settable.
 */
#region header

using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace PRIRORA.NetworkTypes.TimecodeLib
{
	[DataContract]
    [ProtoContract]
	public class TimecodeSourceValueEventArgs : ValueEventArgs
	{
		[DataMember]
        [ProtoMember(1)]
        readonly TimecodeSource m_source;

		public TimecodeSourceValueEventArgs(TimecodeSource source)
		{
			m_source = source;
		}

		public TimecodeSourceValueEventArgs()
		{
		}

		public TimecodeSource Source => m_source;

		[DataMember]
        [ProtoMember(2)]
	    eFrameRate m_validFrameRates;

	    public eFrameRate ValidFrameRates
	    {
	        get { return m_validFrameRates; }
	        set { m_validFrameRates = value; }
	    }

	    public override string ToString()
	    {
	        // A null source prints as empty brackets, because string concatenation treats null as
	        // empty.
	        return "Source: [" + m_source + "] Valid frame rates: [" + m_validFrameRates + "]";
	    }
	}
}
