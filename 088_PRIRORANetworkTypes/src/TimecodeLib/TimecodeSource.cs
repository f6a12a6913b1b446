/*
 * Holds a timecode source as a port id, a port name and a TimecodeSourceNames value, all set once
 * by the constructor. ToString joins the name and the source with a dot, so port name A with
 * source S prints as A.S.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.TimecodeLib
{
    /// <summary>
    /// Class to store info about the timecode source.
    /// </summary>
    [DataContract, ProtoContract]
    public class TimecodeSource : ICloneable
    {
        [DataMember, ProtoMember(1)]
        private readonly int m_portId;

        [DataMember, ProtoMember(2)]
        private readonly string m_portName;

        [DataMember, ProtoMember(3)]
        private readonly TimecodeSourceNames m_source;

        public TimecodeSource(int portId, string portName, TimecodeSourceNames source)
        {
            m_portId = portId;
            m_portName = portName;
            m_source = source;
        }

		/// <summary>
		/// Leaves the id at 0 and the name null unless a serializer sets them; ToString then begins
		/// with the dot.
		/// </summary>
		public TimecodeSource()
		{
			// Supporting Protocol.Buffers
		}

        public int PortId
        {
            get { return m_portId; }
        }
        
        public string PortName
        {
            get { return m_portName; }
        }

        public TimecodeSourceNames Source
        {
            get { return m_source; }
        }

        public override string ToString()
        {
            return PortName + "." + Source.ToString();
        }
        
        public object Clone()
        {
            // A shallow copy; the only reference field is a string.
            return MemberwiseClone();
        }
    }
}
