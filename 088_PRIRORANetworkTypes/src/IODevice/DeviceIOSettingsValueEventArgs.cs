namespace PRIRORA.NetworkTypes.IODevice {
    using System.Runtime.Serialization;
    using ProtoBuf;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// NetworkIODevice.IOSettings value args
    /// </summary>
    [DataContract]
    [ProtoContract]
    [KnownType(typeof(AdcSettings))]
    [KnownType(typeof(DacSettings))]
    [KnownType(typeof(RensaviaInputPairSettings))]
    [KnownType(typeof(RensaviaOutputPairSettings))]
    public class DeviceIOSettingsValueEventArgs : ValueEventArgs {
        /// <summary>
        /// Settings objects are mutable and can be shared, so the args are never reported as
        /// immutable.
        /// </summary>
        public override bool CanBeConsideredImmutable {
            get {
                // assume no, but settings types may have 'freeze' to enforce immutability,
                //    which should be handled by new code.
                return false;
            }
        }

        /// <summary>
        /// Device index for the settings. 
        /// </summary>
        /// <remarks>
        /// The device index is tied to the <see cref="DeviceMap"/> that owns
        /// it, and is the adjacent index to the IP index of a device.
        /// </remarks>
        [DataMember]
        [ProtoMember(1)]
        public int DeviceIndex { get; set; }

        /// <summary>
        /// DynamicType makes protobuf-net write type information so the concrete settings class
        /// survives transport; the KnownType list does the same for DataContract.
        /// </summary>
        [DataMember]
        [ProtoMember(2, DynamicType = true)]
        public object Settings { get; set; }

        /// <summary>
        /// Settings index to which these settings apply. Valid range values
        /// are specific to the settings type and device.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        public int SettingsIndex { get; set; }
    }
}
