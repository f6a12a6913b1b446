using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.MiscAssignerArgs
{
    /// <summary>
    /// Entries are equal when regularity, regular and index match. Display name and context text
    /// are ignored, so they can change without moving an entry within a hash set or dictionary.
    /// </summary>
    public class PathAssignmentDestMenuItem : IEquatable<PathAssignmentDestMenuItem>
    {
        /// <summary>
        /// The destination's desired regularity.
        /// </summary>
        [DataMember]
        private readonly AssignerRegularity m_regularity;
        
        /// <summary>
        /// The destination's regular for its regularity.
        /// </summary>
        [DataMember]
        private readonly int m_regular;

        /// <summary>
        /// The destinatino's index within the regular. (For example, if there are two regulars in the path, this would be 0 or 1.)
        /// </summary>
        [DataMember]
        private readonly int m_index;

        /// <summary>
        /// The display name of the destination.
        /// </summary>
        [DataMember]
        private string m_displayName = "";

        /// <summary>
        /// The context of the destination.
        /// </summary>
        [DataMember]
        private string m_contextDisplay = "";

        public PathAssignmentDestMenuItem(string displayName, AssignerRegularity regularity, int regular, int index, string contextDisplay = "")
        {
            m_displayName = displayName;
            m_regularity = regularity;
            m_regular = regular;
            m_index = index;
            m_contextDisplay = contextDisplay;
        }

        /// <summary>
        /// These two are settable because they take no part in equality or hashing.
        /// </summary>
        public string DisplayName { get => m_displayName; set => m_displayName = value; }
        public int Regular { get => m_regular; }
        public AssignerRegularity Regularity { get => m_regularity; }
        public int Index { get => m_index; }
        public string ContextDisplay { get => m_contextDisplay; set => m_contextDisplay = value; }

        public override bool Equals(object obj)
        {
            // A null argument or an object of another type gives false through the as cast.
            return this.Equals(obj as PathAssignmentDestMenuItem);
        }

        public bool Equals(PathAssignmentDestMenuItem other)
        {
            if (other is null)
                return false;

            if (System.Object.ReferenceEquals(other, this))
                return true;

            return other.Regularity == this.Regularity && other.Regular == this.Regular && other.Index == this.Index;
        }

        public override int GetHashCode()
        {
            // Uses the same three fields as Equals, so equal entries hash alike. Overflow wraps in
            // the default unchecked context. Regularity 0, regular 1, index 2 gives 62570378.
            return ((397 ^ (int)m_regularity) * 397 ^ m_regular) * 397 ^ m_index;
        }

        public override string ToString()
        {
            StringBuilder s = new StringBuilder("");
            s.Append("\"").Append(DisplayName).Append("\" ").Append(Regularity).Append(" ").Append(Regular).Append(" ").Append(Index);
            return s.ToString();
        }
    }
}
