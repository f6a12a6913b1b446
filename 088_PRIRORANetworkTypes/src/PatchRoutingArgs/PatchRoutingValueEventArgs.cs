/*
 * Carries one patch routing command with a path and a free string argument, all set once by the
 * three-argument constructor; private setters mean no outside code can change them after
 * construction.
 */
namespace PRIRORA.NetworkTypes.PatchRoutingArgs
{
    using System.Runtime.Serialization;
    using ProtoBuf;

    [DataContract]
    [ProtoContract]
    public class PatchRoutingValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public PatchRoutingCommand PatchRoutingCmd { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public string PathArgument { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public string StringArgument { get; private set; }

        //protobuf no parameters constructor
        public PatchRoutingValueEventArgs()
        {
        }

        /// <summary>
        /// filePath is stored as PathArgument and argument as StringArgument; nothing is checked,
        /// so nulls pass straight through.
        /// </summary>
        public PatchRoutingValueEventArgs(PatchRoutingCommand command, string filePath, string argument)
        {
            PatchRoutingCmd = command;
            PathArgument = filePath;
            StringArgument = argument;
        }
    }
}
