/*
 * Event payload wrapping one remote machine command, which may be of either registered subtype.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class RemoteMachineCommandValueEventArgs : ValueEventArgs
    {
        // IMMUTABLE: There is no public setter for the payload

        public RemoteMachineCommandValueEventArgs(RemoteMachineCommandData cmd)
        {
            // The payload has only a private setter, so only this constructor or a serializer
            // fills it.
            PriroraAssert.Assert(cmd != null, "Bad command data");
            CommandData = cmd;
        }

        public RemoteMachineCommandValueEventArgs()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public RemoteMachineCommandData CommandData { get; private set; }
    }
}
