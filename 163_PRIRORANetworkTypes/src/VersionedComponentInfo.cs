using System;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// A description of a firmware versioned component of a tile.
    /// 
    /// Includes a Device Name with which to identify the component, the current version,
    /// and the data relating to how a new firmware can be loaded to the device.
    /// </summary>
    [DataContract]
    public class VersionedComponentInfo
    {
        /// <summary>
        /// A null name becomes empty, so DeviceName is never null when the object is built through
        /// this constructor.
        /// </summary>
        public VersionedComponentInfo(string deviceName, int currentVersion, int connector, int daisyChainIndex = 0, bool isLocal = false)
        {
            // The DataContract serializer skips constructors, so a deserialized object keeps
            // whatever name was sent, null included.
            m_deviceName = deviceName ?? string.Empty;
            m_connector = connector;
            m_currentVersion = currentVersion;
            m_daisyChainIndex = daisyChainIndex;
            // isLocal is stored as given and is not worked out from the connector.
            m_isLocal = isLocal;
        }

        /// <summary>
        /// Name used to identify device.
        /// </summary>
        public string DeviceName
        {
            get
            {
                return m_deviceName;
            }
        }

        /// <summary>
        /// Current version number of the firmware as read from the device.
        /// </summary>
        public int CurrentVersion
        {
            get
            {
                return m_currentVersion;
            }
        }
         
        /// <summary>
        /// Connector the firmware device is connected to.
        /// </summary>
        public int Connector
        {
            get
            {
                return m_connector;
            }
        }

        /// <summary>
        /// Index of this device in a daisy chained set of devices.
        /// </summary>
        public int DaisyChainIndex
        {
            get
            {
                return m_daisyChainIndex;
            }
        }

        /// <summary>
        /// Takes value of true of this firmware device lives in the local card
        /// (i.e. the device connector is defined)
        /// </summary>
        public bool IsLocal
        {
            get
            {
                return m_isLocal;
            }
        }

        /// <summary>
        /// String representations of the device names
        /// </summary>
        [DataMember]
        private readonly string m_deviceName;

        /// <summary>
        /// Connector the firmware device is connected to.
        /// If undefined the device is in the local card.
        /// </summary>
        [DataMember]
        private readonly int m_connector;

        /// <summary>
        /// Current version number of the firmware.
        /// </summary>
        [DataMember]
        private readonly int m_currentVersion;

        /// <summary>
        /// Index of this device in a daisy chained set of devices.
        /// </summary>
        [DataMember]
        private readonly int m_daisyChainIndex;

        /// <summary>
        /// If value of true if this firmware device lives in the local card.
        /// (I.e. the device connector is defined).
        /// </summary>
        [DataMember]
        private readonly bool m_isLocal;
    }
}
