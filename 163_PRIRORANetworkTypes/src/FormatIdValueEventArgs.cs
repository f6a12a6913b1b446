/*
 * Carries a single FormatId as a serialisable ValueEventArgs with value equality. Two instances
 * are equal when they have the same runtime type and equal format ids, and the hash code comes
 * from the format id alone, so it agrees with Equals.
 */
using System.Text;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract, DataContract]
    public class FormatIdValueEventArgs : ValueEventArgs
    {
        [ProtoMember(1), DataMember]
        readonly FormatId m_formatIdValue;

        public FormatIdValueEventArgs(FormatId formatId)
        {
            m_formatIdValue = formatId;
        }

        public FormatIdValueEventArgs()
        {
            //Deserialisation
        }

        public FormatId FormatIdValue { get { return m_formatIdValue; } }

        /// <summary>
        /// Comparing exact runtime types means an instance of a subclass is never equal to a plain
        /// FormatIdValueEventArgs, even when both hold the same format id.
        /// </summary>
        public bool Equals(FormatIdValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }
            if (other.GetType() != GetType())
            {
                return false;
            }
            return m_formatIdValue.Equals(other.m_formatIdValue);
        }

        public override bool Equals(object obj)
        {
            // Returns true at once for the same reference; otherwise the "as" cast yields null for
            // any other type, and the typed overload then returns false.
            if (this == obj) { return true; }

            return Equals(obj as FormatIdValueEventArgs);
        }

        public override int GetHashCode()
        {
            return m_formatIdValue.GetHashCode();
        }

        public override string ToString()
        {
            return new StringBuilder(base.ToString()).Append(" ").Append(m_formatIdValue.ToString()).ToString();
        }

        /// <summary>
        /// Shows only the format's Name, while ToString adds the base text in front of the full
        /// format id.
        /// </summary>
        public override string ToDisplayString()
        {
            return m_formatIdValue.Name;
        }
    }
}
