/*
 * Extends the sample-rate prepare event args with a serializable flag telling whether the change
 * needs a reboot.
 */
namespace PRIRORA.NetworkTypes.IODevice
{
    using System.Runtime.Serialization;
    using ProtoBuf;

    [DataContract]
    [ProtoContract]
    public class DanteDeviceSampleRatePrepareEventArgs : EnumPrepareEventArgs<SampleRate>
    {

        [DataMember]
        [ProtoMember(1)]
        public bool NeedsReboot { get; set; }

    }
}
