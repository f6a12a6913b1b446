/*
 * Describes one entry in a soft-key function menu: display strings plus five fields that identify
 * an assigner function (name, regularity, regular, index and location). Equals and GetHashCode use
 * only those five, and GetFunctionId packs the same five into a NetworkFunctionId. Two items with
 * different display text but the same function therefore count as equal. The identity fields are
 * readonly and set only by the full constructor, while the display strings stay settable.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.MiscAssignerArgs
{
    [DataContract]
    [ProtoContract]
    public class SoftKeyFunctionMenuItem : IEquatable<SoftKeyFunctionMenuItem>
    {
        /// <summary>
        /// The three optional strings become empty when null; displayName and functionName are
        /// stored as given and may be null.
        /// </summary>
        public SoftKeyFunctionMenuItem(string displayName, string functionName, AssignerRegularity regularity, int regular, int index, AssignerFunctionLocation location, bool isDisplayNumber, string contextDisplay = null, string buttonDisplayName = null, string displayNameWithContext = null)
        {
            m_displayName = displayName;
            m_functionName = functionName;
            m_regularity = regularity;
            m_regular = regular;
            m_index = index;
            m_location = location;
            m_isDisplayNumber = isDisplayNumber;
            m_contextDisplay = contextDisplay ?? string.Empty;
            m_buttonDisplayName = buttonDisplayName ?? string.Empty;
            m_displayNameWithContext = displayNameWithContext ?? string.Empty;
        }

        /// <summary>
        /// This leaves the strings at their empty initial values, the enums at their zero values
        /// and the integers at zero.
        /// </summary>
        public SoftKeyFunctionMenuItem()
        {
        }

        [DataMember]
        [ProtoMember(3)]
        readonly AssignerRegularity m_regularity;

        [DataMember]
        [ProtoMember(4)]
        readonly int m_regular;

        [DataMember]
        [ProtoMember(5)]
        readonly int m_index;

        [DataMember]
        [ProtoMember(6)]
        readonly AssignerFunctionLocation m_location;

        [DataMember]
        [ProtoMember(7)]
        readonly bool m_isDisplayNumber;

        public string DisplayName
        {
            get => m_displayName;
            set => m_displayName = value;
        }

        [DataMember]
        [ProtoMember(1)]
        string m_displayName = string.Empty;

        public string Name => m_functionName;

        [DataMember]
        [ProtoMember(2)]
        readonly string m_functionName = string.Empty;

        public int Regular => m_regular;

        public AssignerRegularity Regularity => m_regularity;

        public int Index => m_index;

        public AssignerFunctionLocation Location => m_location;

        public bool IsDisplayNumber => m_isDisplayNumber;

        public string ContextDisplay
        {
            get => m_contextDisplay;

            set => m_contextDisplay = value;
        }

        [DataMember]
        [ProtoMember(8)]
        string m_contextDisplay = string.Empty;

        public string ButtonDisplayName
        {
            get => m_buttonDisplayName;

            set => m_buttonDisplayName = value;
        }

        [DataMember]
        [ProtoMember(9)]
        string m_buttonDisplayName = string.Empty;

        public string DisplayNameWithContext
        {
            get => m_displayNameWithContext;

            set => m_displayNameWithContext = value;
        }

        [DataMember]
        [ProtoMember(10)]
        string m_displayNameWithContext = string.Empty;

        public NetworkFunctionId GetFunctionId()
        {
            return new NetworkFunctionId(Name, Regularity, Regular, Index, Location);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SoftKeyFunctionMenuItem);
        }

        public bool Equals(SoftKeyFunctionMenuItem other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(other, this))
                return true;
            // IsDisplayNumber and the display strings are left out, so changing them never alters
            // an item's equality or hash. Name is compared by string value.
            return other.Name == Name &&
                   other.Regularity == Regularity &&
                   other.Regular == Regular &&
                   other.Index == Index &&
                   other.Location == Location;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null name hashes as 0. Each step multiplies by 397 and XORs the next field,
                // wrapping on overflow inside unchecked. The fields match those Equals compares,
                // so equal items hash alike.
                var hashCode = m_functionName != null ? m_functionName.GetHashCode() : 0;
                hashCode = (hashCode*397) ^ (int) m_regularity;
                hashCode = (hashCode*397) ^ m_regular;
                hashCode = (hashCode*397) ^ m_index;
                hashCode = (hashCode*397) ^ (int) m_location;
                return hashCode;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Example: name Mute, regularity NotSet, regular 3 and index 0 give Mute" NotSet 3 0,
            // with the quote written straight after the name.
            sb.Append(Name).Append("\" ").Append(Regularity).Append(" ").Append(Regular).Append(" ").Append(Index);
            return sb.ToString();
        }
    }
}
