/*
 * Describes the version state of one updatable component: its name, current and required version
 * strings, a status text, whether an update is required or supported, a button label, and its
 * location (connector, daisy chain index, card, device serial). The string constants hold fixed
 * status and label texts, and UpdateLabel is the default label. All fields are readonly and set by
 * the constructor. Value equality and the hash both cover the same subset of fields.
 */
using System.Runtime.Serialization;
using System.Linq;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// A serializable container that holds versioning information
    /// </summary>
    [DataContract, ProtoContract]
    public class VersionData : System.IEquatable<VersionData>
    {

        /// <summary>
        /// These are const, so their values are compiled into every assembly that uses them;
        /// changing one means rebuilding those assemblies.
        /// </summary>
        public const string ConnectionLostMessage = "Connection lost";
        public const string NotConnectedMessage = "Not connected";
        public const string NoCurrentVersionErrorMessage = "Error: No current version";
        public const string MissingUpdateFileErrorMessage = "Error: Missing update file";
        public const string NoValidUpdateFileMessage = "No valid update file found";
        public const string VerifyingUpdateFile = "Verifying update file";
        public const string UpToDateMessage = "Up to date";
        public const string ReprogramMessage = "Press and hold button to reprogram device";
        public const string AutoUpdatePendingMessage = "Automatic update pending";
        public const string UpdateDeviceReferMessage = "Press and hold button to start update (refer to install notes)";
        public const string UpdateRequiredMessage = "Update required (refer to install notes)";
        public const string ExportMessage = "Press and hold button to export update file";
        public const string RestartRequiredMessage = "Console restart required";
        public const string ManualUpdateRequiredMessage = "Manual update required";
        public const string UpdateDeviceMessage = "Press and hold button to start update";

        /// <summary>
        /// Button label texts; UpdateLabel is also the constructor's default for buttonLabel.
        /// </summary>
        public const string UpdateLabel = "Update";
        public const string ReprogramLabel = "Reprogram";
        public const string ExportLabel = "Export";

        /// <summary>
        /// Each ProtoMember number identifies a field in serialized data, so the numbers must stay
        /// unique and must not be renumbered or reused, or stored data maps to the wrong field.
        /// </summary>
        [DataMember,ProtoMember(1)]
        private readonly string m_name;

        [DataMember, ProtoMember(2)]
        private readonly string m_currentVersion;

        [DataMember, ProtoMember(3)]
        private readonly string m_requiredVersion;

        [DataMember, ProtoMember(4)]
        private readonly string m_status;

        [DataMember, ProtoMember(5)]
        private readonly bool m_updateRequired;

        [DataMember, ProtoMember(6)]
        private readonly int m_connector;

        [DataMember, ProtoMember(7)]
        private readonly int m_daisyChainIndex;

        [DataMember, ProtoMember(8)]
        private readonly int m_card;

        [DataMember, ProtoMember(9)]
        private readonly string m_buttonLabel;

        [DataMember, ProtoMember(10)]
        private readonly string m_deviceSerial;

        [DataMember, ProtoMember(11)]
        private readonly bool m_updateSupported;

        /// <summary>
        /// Name of version data.
        /// </summary>
        public string Name 
        {
            get { return m_name; }
        }

        /// <summary>
        /// Fully qualified version number
        /// </summary>
        public string CurrentVersion 
        {
            get { return m_currentVersion; }
        }

        /// <summary>
        /// Fully qualified version number
        /// </summary>
        public string RequiredVersion 
        {
            get { return m_requiredVersion; }
        }

        /// <summary>
        /// Version status message
        /// </summary>
        public string Status 
        {
            get { return m_status; }
        }

        /// <summary>
        /// If we need to update to the required version
        /// </summary>
        public bool UpdateRequired
        {
            get { return m_updateRequired; }
        }

        /// <summary>
        /// Connector number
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
        /// Card number for GPU on which the video sender resides
        /// </summary>
        public int Card
        {
            get { return m_card; }
        }

        /// <summary>
        /// Text string for button label
        /// </summary>
        public string ButtonLabel
        {
            get { return m_buttonLabel; }
        }

        /// <summary>
        /// Takes DeviceSerial from the DeviceFirmwareVersion so the right one can be targetted for updating
        /// </summary>
        public string DeviceSerial
        {
            get { return m_deviceSerial; }
        }

        /// <summary>
        /// The constructor defaults this to true, but the parameterless constructor leaves it false
        /// unless a serializer sets it.
        /// </summary>
        public bool UpdateSupported 
        {
            get { return m_updateSupported; }
        }
 
        /// <summary>
        /// Only name, current, required, status and updateRequired must be given; the rest default
        /// to the Update label, zero location values, no serial and update supported.
        /// </summary>
        public VersionData(string name, string current, string required, string status, bool updateRequired, string buttonLabel = UpdateLabel,
            int connector = 0, int daisyChainIndex = 0, int card = 0, string deviceSerial = null, bool updateSupported = true)
        {
            m_name = name;
            m_currentVersion = current;
            m_requiredVersion = required;
            m_status = status;
            m_buttonLabel = buttonLabel;
            m_updateRequired = updateRequired;
            m_connector = connector;
            m_daisyChainIndex = daisyChainIndex;
            m_card = card;            
            m_deviceSerial = deviceSerial;
            m_updateSupported = updateSupported;
        }

		/// <summary>
		/// Leaves strings null and numbers and flags at zero or false unless a serializer sets
		/// them.
		/// </summary>
		public VersionData()
		{
			// Supporting Protocol.Buffers
		}

        /// <summary>
        /// The is check makes a null argument or one of another type return false without calling
        /// the typed Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool isVersionData = obj is VersionData;
            VersionData other = obj as VersionData;
            return (isVersionData && Equals(other));
        }

        /// <summary>
        /// Combines, in order, name, current, required, status, updateRequired, connector, card and
        /// serial, multiplying by 397 before each XOR so field order matters. A null string adds 0,
        /// and overflow wraps in the default unchecked context. It uses exactly the fields Equals
        /// compares, so equal instances hash alike; ButtonLabel, DaisyChainIndex and
        /// UpdateSupported affect neither.
        /// </summary>
        public override int GetHashCode()
		{
            int result = m_name != null ? m_name.GetHashCode() : 0;
            result = (result * 397) ^ (m_currentVersion != null ? m_currentVersion.GetHashCode() : 0);
            result = (result * 397) ^ (m_requiredVersion != null ? m_requiredVersion.GetHashCode() : 0);
            result = (result * 397) ^ (m_status != null ? m_status.GetHashCode() : 0);
            result = (result * 397) ^ m_updateRequired.GetHashCode();
            result = (result * 397) ^ m_connector;
            result = (result * 397) ^ m_card;
            result = (result * 397) ^ (m_deviceSerial != null ? m_deviceSerial.GetHashCode() : 0);
            return result;
		}

        /// <summary>
        /// Test for equality.
        /// </summary>
        /// <param name="other">The version data to compare with</param>
        /// <returns>True if equal by value</returns>
        public bool Equals(VersionData other)
        {
            // VersionData does not overload ==, so this is a reference null check.
            if (other==null)
            {
                return false;
            }
            if (ReferenceEquals(this,other))
            {
                return true;
            }
            // Static string.Equals compares ordinally and treats two nulls as equal, so two
            // entries with null versions match.
            if (!string.Equals(m_name,other.m_name) || !string.Equals(m_currentVersion,other.m_currentVersion) || !string.Equals(m_requiredVersion,other.m_requiredVersion) || !string.Equals(m_status,other.m_status))
            {
                return false;
            }
            if (!m_updateRequired.Equals(other.m_updateRequired))
            {
                return false;
            }
            if (m_connector != other.m_connector)
            {
                return false;
            }
            if (m_card != other.m_card)
            {
                return false;
            }
            // String == also compares by ordinal value and accepts null on either side.
            return m_deviceSerial == other.m_deviceSerial;
        }
	}
}
