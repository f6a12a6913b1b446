using System.Runtime.Serialization;
using PRIRORA.WelveZo;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.Snapshotting;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Represents IODevice configuration in a DanteDevice.
    /// </summary>
    [KnownType(typeof(Capabilities))]
    [DataContract]
    [KnownType(typeof(DanteDeviceChannelsSnapshot))]
    [KnownType(typeof(SubHostId))]
    [KnownType(typeof(Snapshot))]
    public class DanteDeviceSettings : DeviceSettings, IHasCapabilities
    {
        /// <summary>
        /// Known types are registered once per AppDomain, before first use, so serialized snapshots
        /// holding these enum values can be read back.
        /// </summary>
        static DanteDeviceSettings()
        {
            AddKnownTypes(typeof(DanteDeviceSettings));

            // AnalogueInputMode and OwnershipState values stored inside a Snapshot must be known
            // to the serializer, or reading them back fails.
            Snapshot.AddKnownTypes(typeof(AnalogueInputMode), typeof(OwnershipState));
        }

        /// <summary>
        /// Gets or sets the snapshot of the device.
        /// </summary>
        [DataMember]
        public Snapshot DeviceSnapshot { get; set; }

        /// <summary>
        /// Gets or sets the state of the DanteDevice parameters.
        /// </summary>
        [DataMember]
        public DanteDeviceChannelsSnapshot ChannelsSnapshot { get; set; }

        /// <summary>
        /// Capabilities is also listed as a KnownType so its runtime type serializes with the
        /// settings.
        /// </summary>
        [DataMember]
        public Capabilities Capabilities { get; set; }
    }
}
