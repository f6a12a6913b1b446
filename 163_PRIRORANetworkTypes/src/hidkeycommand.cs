/*
 * Describes one keystroke as modifiers, a key code and a delay in milliseconds before it,
 * serialized by protobuf-net and DataContract through its three private fields. Values are fixed
 * at construction or copied from another instance, and equality, hashing and text output all use
 * the same three fields.
 */
namespace PRIRORA.NetworkTypes
{
    using System;
    using System.Runtime.Serialization;
    using System.Text;

    using ProtoBuf;

    [ProtoContract]
    [DataContract]
    public class HidKeyCommand
    {
       [ProtoMember(1)]
       [DataMember]
        private HidKeyboardModifierKeys m_modifiers;
        [ProtoMember(2)]
        [DataMember]
        private HidKeyboardKeyCode m_hidKeyCode;
        [ProtoMember(3)]
        [DataMember]
        private int m_msDelayBefore;

        public HidKeyCommand(HidKeyboardModifierKeys modifiers, HidKeyboardKeyCode hidKeyCode, int msDelayBefore=0)
        {
            this.Modifiers = modifiers;
            this.HidKeyCode = hidKeyCode;
            this.MsDelayBefore = msDelayBefore;
        }

        public HidKeyCommand() { }

        public HidKeyCommand(HidKeyCommand other)
        {
            this.HidKeyCode = other.HidKeyCode;
            this.Modifiers = other.Modifiers;
            this.MsDelayBefore = other.MsDelayBefore;
        }

        public HidKeyboardModifierKeys Modifiers { get { return m_modifiers; } private set { m_modifiers = value; } }

        public HidKeyboardKeyCode HidKeyCode { get { return m_hidKeyCode; } private set { m_hidKeyCode = value; } }

        public int MsDelayBefore { get { return m_msDelayBefore; } private set { m_msDelayBefore = value; } }

        /// <summary>
        /// Compares field by field without checking the runtime type, so a derived instance with
        /// matching fields counts as equal. Equals(object) routes here, and any argument that is
        /// not a HidKeyCommand becomes null and returns false.
        /// </summary>
        public virtual bool Equals(HidKeyCommand other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return this.Modifiers == other.Modifiers && this.HidKeyCode == other.HidKeyCode && MsDelayBefore == other.MsDelayBefore;
        }

        public override int GetHashCode()
        {
            // Combines the same three fields that Equals compares, so equal commands always hash
            // alike.
            return this.Modifiers.GetHashCode() ^ this.HidKeyCode.GetHashCode() ^ this.MsDelayBefore;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as HidKeyCommand);
        }

        public override string ToString()
        {
            var bui = new StringBuilder();
            // Output runs key, modifiers, delay, for example [HidKeyCode: …][HidModifiers:
            // …][MsDelayBefore: 0], which is not the field order.
            bui.Append("[HidKeyCode: ").Append(this.HidKeyCode).Append("]");
            bui.Append("[HidModifiers: ").Append(this.Modifiers).Append("]");
            bui.Append("[MsDelayBefore: ").Append(this.MsDelayBefore).Append("]");

            return bui.ToString();
        }

    }

}
