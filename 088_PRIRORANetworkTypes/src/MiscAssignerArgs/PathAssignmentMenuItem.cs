/*
 * Describes one entry of a path assignment menu with a display name, a regularity, a regular, an
 * index and a context text. Identity rests only on regularity, regular and index: Equals and
 * GetHashCode both ignore the two settable strings, so renaming an item or changing its context
 * leaves its equality and hash unchanged and keeps it findable in hash-based collections.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace PRIRORA.NetworkTypes.MiscAssignerArgs
{
    public class PathAssignmentMenuItem : IEquatable<PathAssignmentMenuItem>
    {
        [DataMember]
        string m_displayName = "";
        [DataMember]
        readonly AssignerRegularity m_regularity;
        [DataMember]
        readonly int m_regular;
        [DataMember]
        readonly int m_index;
        [DataMember]
        private string m_contextDisplay = "";

        public PathAssignmentMenuItem(string displayName, AssignerRegularity regularity, int regular, int index, string contextDisplay = "")
        {
            m_displayName = displayName;
            m_regularity = regularity;
            m_regular = regular;
            m_index = index;
            m_contextDisplay = contextDisplay;
        }

        public string DisplayName
        {
            get
            {
                return m_displayName;
            }
            set { m_displayName = value; }
        }

        public int Regular
        {
            get { return m_regular; }
        }

        public AssignerRegularity Regularity
        {
            get { return m_regularity; }
        }

        public int Index
        {
            get { return m_index; }
        }

        public string ContextDisplay
        {
            get
            {
                return m_contextDisplay;
            }
            set { m_contextDisplay = value; }
        }

        public override bool Equals(Object obj)
        {
            // The as cast turns null or any other type into null, which the typed overload then
            // rejects.
            return Equals(obj as PathAssignmentMenuItem);
        }

        public bool Equals(PathAssignmentMenuItem other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(other, this))
            {
                return true;
            }
            
            return other.Regularity == Regularity &&
                other.Regular == Regular &&
                other.Index == Index;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes the three equality fields with the same multiply-by-397-and-xor pattern,
                // wrapping on overflow; the strings stay out so the hash agrees with Equals.
                return ((397 ^ (int)m_regularity) * 397 ^
                    m_regular) * 397 ^
                    m_index;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("");
            // Gives the name in quotes followed by regularity, regular and index separated by
            // spaces, so name Main with regular 3 and index 0 ends in "Main" then the regularity
            // then 3 0; the context text is left out.
            sb.Append("\"").Append(DisplayName).Append("\" ").Append(Regularity).Append(" ").Append(Regular).Append(" ").Append(Index);
            return sb.ToString();
        }

    }
}
