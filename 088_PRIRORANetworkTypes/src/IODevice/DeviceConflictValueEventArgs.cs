/*
 * Serializable event payload carrying a device index together with a conflict action and a
 * conflict status. All three properties are settable, so the payload reports itself as not
 * immutable. Status may hold a combined value of the Conflict.Status flags.
 */
namespace PRIRORA.NetworkTypes.IODevice {
    using System;
    using System.Runtime.Serialization;
    using ProtoBuf;
    using PRIRORA.UtilsLib;
    
    /// <summary>
    /// Service event args for the conflict resolution status of a device.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class DeviceConflictValueEventArgs : ValueEventArgs {
        public override bool CanBeConsideredImmutable {
            get {
                return false;
            }
        }

        public DeviceConflictValueEventArgs() { }

        [DataMember]
        [ProtoMember(1)]
        public int Index { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public Conflict.Action Action { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public Conflict.Status Status { get; set; }
    }
}
