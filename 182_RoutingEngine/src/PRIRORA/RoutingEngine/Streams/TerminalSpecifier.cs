/*
 * Identifies one receive or transmit point as a terminal, slot number, protocol and address, all
 * fixed at construction through private setters. Two specifiers are equal when terminal and
 * address compare equal, the slots match and the protocol is the very same object; the hash mixes
 * all four values. Both string forms show terminal, slot and protocol but leave the address out,
 * the decorated one asking the terminal to render itself.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;

namespace PRIRORA.RoutingEngine.Streaming
{
    public sealed class TerminalSpecifier : IEquatable<TerminalSpecifier>, INetDecoratable
    {
        #region Fields

        private Terminal _terminal;
        private short _slotNumber;
        private CommunicationsProtocol _protocol;
        private Address _address;

        #endregion


        #region Constructors

        /// <summary>
        /// No argument is checked; Terminal, Protocol and Address must not be null, because Equals
        /// and GetHashCode call methods on them.
        /// </summary>
        public TerminalSpecifier(Terminal terminal, short slotNumber, CommunicationsProtocol protocol, Address address)
        {
            Terminal = terminal;
            SlotNumber = slotNumber;
            Protocol = protocol;
            Address = address;
        }

        #endregion


        #region Properties

        public Terminal Terminal
        {
            get { return _terminal; }
            private set { _terminal = value; }
        }

        public short SlotNumber
        {
            get { return _slotNumber; }
            private set { _slotNumber = value; }
        }

        public CommunicationsProtocol Protocol
        {
            get { return _protocol; }
            private set { _protocol = value; }
        }

        public Address Address
        {
            get { return _address; }
            private set { _address = value; }
        }

        #endregion


        #region IEquatable<TerminalSpecifier> and Parent

        public bool Equals(TerminalSpecifier other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            // Protocol is compared by reference, not by Equals, so two distinct protocol objects
            // with the same content make the specifiers unequal.
            return Terminal.Equals(other.Terminal)
                   && SlotNumber == other.SlotNumber
                   && ReferenceEquals(Protocol, other.Protocol)
                   && Address.Equals(other.Address);
        }

        #endregion


        #region Object Overrides

        public override bool Equals(object obj)
        {
            // The as cast turns any non-specifier into null, which the typed Equals answers with
            // false; the class is sealed, so no subclass can reach this overload.
            return Equals(obj as TerminalSpecifier);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each field is folded in as (hash * 397) ^ value, so slot 2 on a terminal hashing
                // to h gives (h * 397) ^ 2 before protocol and address follow; unchecked lets
                // every step wrap on overflow.
                int hashCode = Terminal.GetHashCode();
                hashCode = (hashCode * 397) ^ SlotNumber.GetHashCode();
                hashCode = (hashCode * 397) ^ Protocol.GetHashCode();
                hashCode = (hashCode * 397) ^ Address.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}[{1}][{2}]", Terminal, SlotNumber, Protocol);
        }

        #endregion


        #region INetDecoratable Implementation

        public string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            return string.Format("{0}[{1}][{2}]", Terminal.ToDecoratedString(netManager, flags), SlotNumber, Protocol);
        }

        #endregion
    }
}
