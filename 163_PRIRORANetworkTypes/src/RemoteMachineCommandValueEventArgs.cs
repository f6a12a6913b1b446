/*
 * Wraps one remote machine command as a serializable event payload.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [DataContract]
    public class RemoteMachineCommandValueEventArgs : ValueEventArgs
    {
        public RemoteMachineCommandValueEventArgs(RemoteMachineCommandData cmd)
        {
            CommandData = cmd;
        }

        public RemoteMachineCommandValueEventArgs()
        {
        }

        /// <summary>
        /// Declared as the abstract base type, so the concrete subtype is carried through the
        /// ProtoInclude and KnownType entries on RemoteMachineCommandData.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        public RemoteMachineCommandData CommandData { get; set; }
    }
}
