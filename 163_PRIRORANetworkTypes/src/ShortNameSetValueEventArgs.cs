/*
 * Immutable argument that sets a short name together with its edit status. Both values are
 * read-only data members, set once by the constructor.
 */
using System;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    public class ShortNameSetValueEventArgs : ValueEventArgs
    {
        [DataMember]
        private readonly NameEditStatus m_shortNameEditStatus;

        /// <summary>
        /// The empty-string initializer runs first and the constructor then replaces it, so
        /// ShortName holds whatever name was passed, null included.
        /// </summary>
        [DataMember]
        private readonly String m_shortName = "";

        public ShortNameSetValueEventArgs( string name, NameEditStatus status ) : base()
        {
            m_shortNameEditStatus = status;
            m_shortName = name;
        }

        public NameEditStatus ShortNameEditStatus
        {
            get { return m_shortNameEditStatus; }
        }

        public string ShortName
        {
            get { return m_shortName; }
        }
    }
}
