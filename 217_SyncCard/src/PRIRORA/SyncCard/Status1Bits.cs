/*
 * Wraps the first status byte of a data message; each of its eight bits is one flag in
 * EStatus1Bits, and ToString prints the set flag names in brackets.
 */
using System;

namespace PRIRORA.SyncCard
{
    /// <summary>
    /// This class wraps the Status1 byte in all data messages
    /// </summary>
    public class Status1Bits : StatusBits
    {
        [Flags]
        public enum EStatus1Bits : byte
        {
            Stopped = 0x01,
            Cued = 0x02,
            Chase = 0x04,
            Armed = 0x08,
            Locating = 0x10,
            Recording = 0x20,
            NotLocked = 0x40,
            ReverseDirection = 0x80,
        }

        public Status1Bits(byte statusBits)
        {
            m_bits = statusBits;
        }

        public byte Bits
        {
            get { return m_bits; }
        }

        public override string ToString()
        {
            // Because the enum is [Flags], 0x03 prints as "[Stopped, Cued]"; a zero byte has no
            // named member and prints as "[0]".
            return "[" + ((EStatus1Bits) Bits) + "]";
        }
    }
}
