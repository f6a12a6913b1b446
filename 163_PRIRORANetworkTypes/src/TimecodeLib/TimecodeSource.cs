/*
 * Immutable identity of a timecode source: a port id, a port name and a TimecodeSourceNames value,
 * serialized by field tags 1 to 3 and shallow-copied by Clone.
 */
#region header

using System;
using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace PRIRORA.NetworkTypes.TimecodeLib
{
    [ProtoContract]
    [DataContract]
    public class TimecodeSource : ICloneable
    {
        [DataMember]
        [ProtoMember(1)]
        readonly int m_portId;

        [ProtoMember(2)]
        [DataMember]
        readonly string m_portName;

        [DataMember]
        [ProtoMember(3)]
        readonly TimecodeSourceNames m_source;

        public TimecodeSource(int portId, string portName, TimecodeSourceNames source)
        {
            m_portId = portId;
            m_portName = portName;
            m_source = source;
        }

        public TimecodeSource()
        {
        }

        public int PortId => m_portId;

        public string PortName => m_portName;

        public TimecodeSourceNames Source => m_source;

        /// <summary>
        /// Formats as PortName followed by a dot and the Source enum's name.
        /// </summary>
        public override string ToString()
        {
            return PortName + "." + Source;
        }

        public object Clone()
        {
            // Copies the three readonly fields, an int, a string and an enum, into a new object.
            return MemberwiseClone();
        }
    }
}
