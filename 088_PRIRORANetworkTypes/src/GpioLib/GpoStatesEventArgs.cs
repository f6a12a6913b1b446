/*
 * Event data that pairs a port identifier with a GpioCollection of pin states, tagged for
 * DataContract and protobuf-net serialization.
 */
using System;
using System.Runtime.Serialization;

using ProtoBuf;

namespace PRIRORA.NetworkTypes.GpioLib
{
    [DataContract]
    [ProtoContract]
    public class GpoStatesEventArgs : EventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private int m_gpioPortUid;

        [DataMember]
        [ProtoMember(2)]
        private GpioCollection m_gpioCollection;

        /// <summary>
        /// The port identifier stays at 0 with this constructor.
        /// </summary>
        public GpoStatesEventArgs(GpioCollection states)
        {
            m_gpioCollection = states;
        }

        public GpoStatesEventArgs(int gpioPortUid, GpioCollection gpioCollection)
        {
            m_gpioPortUid = gpioPortUid;
            m_gpioCollection = gpioCollection;
        }

        /// <summary>
        /// For serializers; both fields stay unset until they are filled.
        /// </summary>
        public GpoStatesEventArgs()
        { }

        public int GpioPortUid { get { return m_gpioPortUid; } }
        public GpioCollection GpioCollection { get { return m_gpioCollection; } }
    }
}
