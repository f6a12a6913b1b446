using System;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Holds the version information for a component that may have been renamed by the
    /// user.  Used by the MCParam Hardware Snapshot in conjunction with the component's
    /// current version information.
    /// </summary>
    [DataContract]
    public class VersionedComponentInfo
    {
        /// <summary>
        /// Serialised by data contract only, with no protobuf numbering, so this type is not sent
        /// through protobuf.
        /// </summary>
        [DataMember]
        private readonly string m_deviceName;

        [DataMember]
        private readonly int m_connector;

        /// <summary>
        /// Here the version is a single integer, unlike the string versions in VersionData.
        /// </summary>
        [DataMember]
        private readonly int m_currentVersion;

        [DataMember]
        private readonly int m_daisyChainIndex;

		[DataMember]
		private readonly bool m_isLocal;

        public VersionedComponentInfo(string deviceName, int currentVersion, int connector, int daisyChainIndex = 0, bool isLocal = false)
        {
            // A null name is stored as an empty string, so DeviceName never returns null.
            m_deviceName = deviceName ?? string.Empty;
            m_connector = connector;
            m_currentVersion = currentVersion;
            m_daisyChainIndex = daisyChainIndex;
			m_isLocal = isLocal;
        }

        /// <summary>
        /// Name of device containing the component
        /// </summary>
        public string DeviceName
        {
            get { return m_deviceName; }
        }

        /// <summary>
        /// Version of component (single version number)
        /// </summary>
        public int CurrentVersion
        {
            get { return m_currentVersion; }
        }

        /// <summary>
        /// Connector containing the component
        /// </summary>
        public int Connector
        {
            get { return m_connector; }
        }

        /// <summary>
        /// Daisy chain index (0 to make it backwards compatible where this was not set)
        /// </summary>
        public int DaisyChainIndex
        {
            get { return m_daisyChainIndex; }
        }

		/// <summary>
		/// If the component is local (built in to console)
		/// </summary>
		public bool IsLocal
		{
			get { return m_isLocal; }
		}
	}
}
