/*
 * Adds the current patch name, its directory item and a save-inhibited flag to the file navigator
 * arguments, sent by protobuf under tags 1 to 3, which must not be renumbered.
 */
namespace PRIRORA.NetworkTypes.PatchRoutingArgs
{
    using System.Runtime.Serialization;
    using ProtoBuf;

    [DataContract]
    [ProtoContract]
    public class PatchRoutingFileNavigatorAssignerArgs : FileNavigatorAssignerArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public string CurrentPatch { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public bool SaveInhibited { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public DirItem CurrentPatchDirItem { get; set; }
    }
}
