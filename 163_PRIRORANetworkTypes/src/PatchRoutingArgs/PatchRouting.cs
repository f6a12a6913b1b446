/*
 * Defines messages for patch routing. The file navigator arguments add the current patch name, its
 * directory entry and a save-inhibit flag. The command value pairs a PatchRoutingCommand with a
 * path and a free string argument.
 */
using System.Runtime.Serialization;
using NetworkCommons;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.PatchRoutingArgs
{
    [DataContract]
    [ProtoContract]
    public class PatchRoutingFileNavigatorAssignerArgs : FileNavigatorAssignerArgs
    {
        public PatchRoutingFileNavigatorAssignerArgs()
        {
        }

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

    [DataContract]
    [ProtoContract]
    public class PatchRoutingValueEventArgs : ValueEventArgs
    {
        public PatchRoutingValueEventArgs()
        {
        }

        /// <summary>
        /// filePath is stored as PathArgument and argument as StringArgument; the parameterless
        /// constructor leaves both null and the command at its enum default.
        /// </summary>
        public PatchRoutingValueEventArgs(PatchRoutingCommand command, string filePath, string argument)
        {
            PatchRoutingCmd = command;
            PathArgument = filePath;
            StringArgument = argument;
        }

        [DataMember]
        [ProtoMember(1)]
        public PatchRoutingCommand PatchRoutingCmd { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public string PathArgument { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public string StringArgument { get; private set; }
    }
}
