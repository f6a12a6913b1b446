using System;
using System.Collections.Generic;

namespace PRIRORA.MidiUtilsLib
{
    /// <summary>
    ///     Holds a raw MIDI packet and a time stamp.
    /// </summary>
    public class MidiPacket
    {
        private readonly byte[] m_Bytes;
        private readonly UInt64 m_TimeStamp;

        public MidiPacket(UInt64 timestamp, byte[] bytes)
        {
            m_TimeStamp = timestamp;
            m_Bytes = bytes;
        }

        /// <summary>
        ///     The Time Stamp of the packet.
        /// </summary>
        public UInt64 TimeStamp
        {
            get { return m_TimeStamp; }
        }

        /// <summary>
        ///     Get the Length of the packet.
        /// </summary>
        public int Length
        {
            // This throws if the packet was built with a null byte array.
            get { return m_Bytes.Length; }
        }

        /// <summary>
        ///     Get the Bytes in the packet.
        /// </summary>
        /// <returns></returns>
        public byte[] GetBytes()
        {
            return m_Bytes;
        }
    }

    /// <summary>
    ///     Event args used to pass MidiPackets around.
    /// </summary>
    public class MidiPacketsEventArgs : EventArgs
    {
        private readonly List<MidiPacket> m_Packets;

        public MidiPacketsEventArgs(List<MidiPacket> packets)
        {
            m_Packets = packets;
        }

        public List<MidiPacket> Packets
        {
            get { return m_Packets; }
        }
    }
}
