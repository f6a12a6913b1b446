using System;
using System.Runtime.Serialization;

namespace PRIRORA.SolraLor.Connections
{
    /// <summary>
    /// A connection between two terminals, by the terminals and the way signals flow between
    /// them. <see cref="From"/> is the terminal signals leave by (the first one where they flow
    /// both ways), <see cref="To"/> the other. Two ids are equal when they run from and to the
    /// same terminals the same way, however their terminals were given.
    /// </summary>
    [DataContract(Name = "ConnectionID")]
    public struct ConnectionID : IEquatable<ConnectionID>, INetDecoratable
    {
        [DataMember(Name = "A")]
        private Terminal m_a;

        [DataMember(Name = "B")]
        private Terminal m_b;

        [DataMember(Name = "SignalFlows")]
        private SignalFlows m_signalFlows;

        public ConnectionID(Terminal a, Terminal b, SignalFlows signalFlows)
        {
            m_a = a;
            m_b = b;
            m_signalFlows = signalFlows;
        }

        public Terminal A
        {
            get { return m_a; }
        }

        public Terminal B
        {
            get { return m_b; }
        }

        public SignalFlows SignalFlows
        {
            get { return m_signalFlows; }
        }

        public Terminal From
        {
            get { return m_signalFlows == SignalFlows.Receive ? m_b : m_a; }
        }

        public Terminal To
        {
            get { return m_signalFlows == SignalFlows.Receive ? m_a : m_b; }
        }

        private bool IsBidirectional
        {
            get { return m_signalFlows == SignalFlows.TransmitOrReceive; }
        }

        public bool Equals(ConnectionID other)
        {
            return From == other.From && To == other.To && IsBidirectional == other.IsBidirectional;
        }

        public override bool Equals(object obj)
        {
            return obj is ConnectionID && Equals((ConnectionID)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (From.GetHashCode() * 397) ^ To.GetHashCode() ^ (IsBidirectional ? 1 : 0);
            }
        }

        public static bool operator ==(ConnectionID left, ConnectionID right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ConnectionID left, ConnectionID right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return From + (IsBidirectional ? "<->" : "->") + To;
        }

        public string ToDecoratedString(DecoratedStringFlags flags = DecoratedStringFlags.Default)
        {
            return ToDecoratedString(NetManager.Instance, flags);
        }

        public string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            return From.ToDecoratedString(netManager, flags) + (IsBidirectional ? "<->" : "->") + To.ToDecoratedString(netManager, flags);
        }
    }
}
