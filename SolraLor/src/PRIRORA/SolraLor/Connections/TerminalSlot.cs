using System;
using System.Globalization;

namespace PRIRORA.SolraLor.Connections
{
    /// <summary>
    /// One slot (channel) of a terminal. Equal when terminal and slot number are.
    /// </summary>
    public struct TerminalSlot : IEquatable<TerminalSlot>, INetDecoratable
    {
        private readonly Terminal m_terminal;

        private readonly short m_slot;

        public TerminalSlot(Terminal terminal, short slot)
        {
            m_terminal = terminal;
            m_slot = slot;
        }

        public Terminal Terminal
        {
            get { return m_terminal; }
        }

        public short Slot
        {
            get { return m_slot; }
        }

        public bool Equals(TerminalSlot other)
        {
            return m_terminal.Equals(other.m_terminal) && m_slot == other.m_slot;
        }

        public override bool Equals(object obj)
        {
            return obj is TerminalSlot && Equals((TerminalSlot)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (m_terminal.GetHashCode() * 397) ^ m_slot.GetHashCode();
            }
        }

        /// <summary>
        /// The terminal, then the slot in brackets, as in <c>0000002A:1[3]</c>.
        /// </summary>
        public override string ToString()
        {
            return m_terminal + "[" + m_slot.ToString(CultureInfo.InvariantCulture) + "]";
        }

        public string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            return m_terminal.ToDecoratedString(netManager, flags) + "[" + m_slot.ToString(CultureInfo.InvariantCulture) + "]";
        }
    }
}
