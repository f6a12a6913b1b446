/*
 * Describes a keystroke as an integer modifier value plus separate Mac and PC scan codes,
 * serialized through its three private fields. Instances are set once through a constructor or
 * copied from another, and Equals, GetHashCode and ToString all work over the same three numbers.
 */
namespace PRIRORA.NetworkTypes
{
    using ProtoBuf;

    using System;
    using System.Runtime.Serialization;
    using System.Text;

    [ProtoContract]
    [DataContract]
    public class KeyCommand
    {
        /// <summary>
        /// Equality and hashing treat this value like any other scan code.
        /// </summary>
        public const int NoScanCode = -1;

        [DataMember]
        [ProtoMember(1)]
        private int m_modifiers;

        [DataMember]
        [ProtoMember(2)]
        private int m_macScanCode;

        [DataMember]
        [ProtoMember(3)]
        private int m_pcScanCode;

        public KeyCommand(int modifiers, int macScanCode, int pcScanCode)
        {
            this.Modifiers = modifiers;
            this.MacScanCode = macScanCode;
            this.PcScanCode = pcScanCode;
        }
        public KeyCommand() { }
        public KeyCommand(KeyCommand other)
        {
            this.Modifiers = other.Modifiers;
            this.MacScanCode = other.MacScanCode;
            this.PcScanCode = other.PcScanCode;
        }

        public int Modifiers { get { return m_modifiers; } private set { m_modifiers = value; } }

        public int MacScanCode { get { return m_macScanCode; } private set { m_macScanCode = value; } }

        public int PcScanCode { get { return m_pcScanCode; } private set { m_pcScanCode = value; } }


        /// <summary>
        /// Matches on all three numbers without a runtime type check; the object overload sends
        /// arguments that are not a KeyCommand here as null, giving false.
        /// </summary>
        public virtual bool Equals(KeyCommand other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            return this.Modifiers == other.Modifiers && this.MacScanCode == other.MacScanCode && this.PcScanCode == other.PcScanCode;
        }

        public override int GetHashCode()
        {
            // Int32 hashes are the values themselves, so this is modifiers ^ mac ^ pc. For
            // example, (1, 2, 3) gives 1^2^3 = 0, the same as (0, 0, 0), and Equals then tells
            // such cases apart.
            return this.Modifiers.GetHashCode() ^ this.MacScanCode.GetHashCode() ^ this.PcScanCode.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as KeyCommand);
        }

        public override string ToString()
        {
            var bui = new StringBuilder();
            bui.Append("[MacScanCode: ").Append(this.MacScanCode).Append("]");
            bui.Append("[PcScanCode: ").Append(this.PcScanCode).Append("]");
            bui.Append("[Modifiers: ").Append(this.Modifiers).Append("]");

            return bui.ToString();
        }
    }
}
