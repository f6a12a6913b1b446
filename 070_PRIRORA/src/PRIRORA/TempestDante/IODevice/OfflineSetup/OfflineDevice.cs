/*
 * Holds an immutable record of one offline device that can be serialized through a data contract:
 * uid, classification, capabilities, host id and two link flags. Only the constructor sets the
 * fields, and each property returns its field unchanged; serialization reads and writes the
 * private fields under fixed names.
 */
using System.Runtime.Serialization;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup
{
    /// <summary>
    /// The explicit Name values fix the serialized contract, so renaming the class or its fields
    /// does not change the stored format.
    /// </summary>
    [DataContract(Name = "OfflineDevice")]
    public sealed class OfflineDevice
    {
        [DataMember(Name = "Uid")]
        private ushort m_uid = 0;

        [DataMember(Name = "Classification")]
        private Classification m_classification;

        [DataMember(Name = "Capabilities")]
        private Capabilities m_capabilities;

        [DataMember(Name = "DeviceHostId")]
        private HostID m_deviceHostId;

        [DataMember(Name = "IsLinked")]
        private bool m_isLinked;

        [DataMember(Name = "HasEverLinked")]
        private bool m_hasEverLinked;

        /// <summary>
        /// Copies each argument into its field without checks, so any combination of isLinked and
        /// hasEverLinked is accepted.
        /// </summary>
        public OfflineDevice(
            ushort uid,
            Classification classification,
            Capabilities capabilities,
            HostID deviceHostId,
            bool isLinked,
            bool hasEverLinked)
        {
            m_uid = uid;
            m_classification = classification;
            m_capabilities = capabilities;
            m_deviceHostId = deviceHostId;
            m_isLinked = isLinked;
            m_hasEverLinked = hasEverLinked;
        }

        public ushort Uid
        {
            get { return m_uid; }
        }

        public Classification Classification
        {
            get { return m_classification; }
        }

        public Capabilities Capabilities
        {
            get { return m_capabilities; }
        }

        public HostID DeviceHostId
        {
            get { return m_deviceHostId; }
        }

        public bool IsLinked
        {
            get { return m_isLinked; }
        }

        public bool HasEverLinked
        {
            get { return m_hasEverLinked; }
        }
    }
}
