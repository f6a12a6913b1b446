/*
 * Defines two event payloads. The prepare payload carries the list of selectable timecode sources,
 * and the value payload carries one chosen source plus the frame rates that are valid for it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.TimecodeLib
{
    [DataContract, ProtoContract]
    public class TimecodeSourcePrepareEventArgs : PrepareEventArgs
    {
        [DataMember, ProtoMember(1)]
        private List<TimecodeSource> m_validSources;

        public TimecodeSourcePrepareEventArgs()
        {
            // Starts as an empty list so items can be added at once; the public setter can still
            // replace it, including with null.
            ValidSources = new List<TimecodeSource>();
        }

        public List<TimecodeSource> ValidSources
        {
            set { m_validSources = value; }
            get { return m_validSources; }
        }
    }

    [DataContract, ProtoContract]
    public class TimecodeSourceValueEventArgs : ValueEventArgs
    {
        public TimecodeSourceValueEventArgs(TimecodeSource source)
        {
            m_source = source;
        }

		public TimecodeSourceValueEventArgs()
		{
			// Supporting Protocol.Buffers
		}

        [DataMember,ProtoMember(1)]
        private readonly TimecodeSource m_source;
        
        /// <summary>
        /// eFrameRate is a flags enum, so this can hold several rates: FPS25 | FPS30 is 6.
        /// </summary>
        [DataMember, ProtoMember(2)]
        private eFrameRate m_validFrameRates;

        public TimecodeSource Source
        {
            get { return m_source; }
        }

        public eFrameRate ValidFrameRates
        {
            get { return m_validFrameRates; }
            set { m_validFrameRates = value; }
        }

        public override string ToString()
        {
            // The null-conditional means a missing source prints as empty brackets instead of
            // throwing.
            return "Source: [" + m_source?.ToString() + "] Valid frame rates: [" + m_validFrameRates + "]";
        }
    }
}
