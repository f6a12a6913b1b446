/*
 * Carries a list of TimecodeSource entries as a prepare event argument; the private field, not the
 * property, carries tag 1.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace  PRIRORA.NetworkTypes.TimecodeLib
{
	[DataContract]
    [ProtoContract]
	public class TimecodeSourcePrepareEventArgs : PrepareEventArgs
	{
        [ProtoMember(1)]
        [DataMember]
		List<TimecodeSource> m_validSources;

		/// <summary>
		/// Starts with an empty list, although the setter accepts null.
		/// </summary>
		public TimecodeSourcePrepareEventArgs()
		{
            ValidSources = new List<TimecodeSource>();
		}

		public List<TimecodeSource> ValidSources
		{
			get
			{
			    return m_validSources;
            }
            set
            {
                m_validSources = value;
            }
		}
	}
}
