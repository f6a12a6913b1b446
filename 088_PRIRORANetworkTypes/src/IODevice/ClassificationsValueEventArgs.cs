/*
 * Carries a list of Classification values as a serializable event payload, with a shared None
 * instance whose array is empty. The public constructor keeps the caller's array as given, and
 * Classifications exposes that same array as a read-only list. ToString writes one classification
 * per line, or a fixed message when there are none.
 */
namespace PRIRORA.NetworkTypes.IODevice {
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Text;
    using ProtoBuf;

    /// <summary>
    /// An event args value that can contain zero or more classifications 
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class ClassificationsValueEventArgs : ValueEventArgs {
        /// <summary>
        /// Built by the private constructor, so its list is empty rather than null.
        /// </summary>
        public static readonly ClassificationsValueEventArgs None = new ClassificationsValueEventArgs();

        [DataMember]
        [ProtoMember(1)]
        private readonly Classification[] m_classifications;

        

        /// <summary>
        /// Initializes the event args with no classifications.
        /// </summary>
        private ClassificationsValueEventArgs() {
            m_classifications = Array.Empty<Classification>();
        }

        public ClassificationsValueEventArgs(Classification[] classifications) {
            // The array is not copied, and a null array would make Classifications null and make
            // ToString throw.
            m_classifications = classifications;
        }

        public IReadOnlyList<Classification> Classifications {
            get { return m_classifications; }
        }

        public override string ToString() {
            if (m_classifications.Length == 0) {
                return "No classifications";
            }

            var sb = new StringBuilder();
            foreach (var c in m_classifications) {
                // AppendLine puts a line break after every entry, the last one included.
                sb.AppendLine(c.ToString());
            }
            return sb.ToString();
        }
    }
}
