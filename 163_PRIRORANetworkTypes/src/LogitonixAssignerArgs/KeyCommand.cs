/*
 * Describes one keystroke as a key code, a scan code and a set of modifier bit flags, serialized
 * through protobuf-net and DataContract attributes on its private fields. Equality compares all
 * three numbers, and the hash code is built from the same three so that equal commands hash alike.
 * ToString prints each value in its own bracketed field.
 */
using ProtoBuf;
using System.Runtime.Serialization;
using System.Text;

namespace PRIRORA.NetworkTypes.LogitonixAssignerArgs
{
    [ProtoContract]
    [DataContract]
    public class KeyCommand
    {
        /// <summary>
        /// The flags are distinct powers of two so they can be OR-ed into Modifiers, e.g. Ctrl plus
        /// Alt is 2 | 4 = 6.
        /// </summary>
        public const int ShiftModifier = 1;
        public const int CtrlModifier = 2;
        public const int AltModifier = 4;
        public const int CommandModifier = 8;

        /// <summary>
        /// ProtoMember numbers 1 to 3 are the wire tags, so renumbering them stops earlier
        /// serialized data from reading back into the same fields.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private int m_modifiers;
        [DataMember]
        [ProtoMember(2)]
        private int m_keyCode;
        [DataMember]
        [ProtoMember(3)]
        private int m_scanCode;

        public KeyCommand() { }
        public KeyCommand (KeyCommand other) 
        {
            KeyCode = other.KeyCode;
            ScanCode = other.ScanCode;
            Modifiers = other.Modifiers;
    }


        /// <summary>
        /// Command modifiers - ctrl, alt, shift,...
        /// </summary>
        public int Modifiers
        {
            get { return m_modifiers; }
            set { m_modifiers = value; }
        }

        public int KeyCode
        {
            get { return m_keyCode; }
            set { m_keyCode = value; }
        }

        public int ScanCode
        {
            get { return m_scanCode; }
            set { m_scanCode = value; }
        }

        public virtual bool Equals(KeyCommand other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return
                (Modifiers == other.Modifiers) &&
                (KeyCode == other.KeyCode) &&
                (ScanCode == other.ScanCode);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // An int hashes to its own value, so Modifiers 6, KeyCode 65 and ScanCode 30 give 6 ^
            // 65 ^ 30 = 89.
            return Modifiers.GetHashCode() ^
                KeyCode.GetHashCode() ^
                ScanCode.GetHashCode();
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            // The as-cast also accepts derived types, and gives null for any other type or for
            // null, which then returns false.
            var ie = obj as KeyCommand;
            if (ie == null)
                return false;

            return this.Equals(ie);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("[KeyCode: ").Append(KeyCode).Append("]");
            sb.Append("[ScanCode: ").Append(ScanCode).Append("]");
            sb.Append("[Modifiers: ").Append(Modifiers).Append("]");
            return sb.ToString();
        }

    }
}
