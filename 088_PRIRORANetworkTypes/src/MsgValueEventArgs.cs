/*
 * Wraps a status message, MsgEventArgs, as a value event.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class MsgValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public MsgEventArgs MsgValue { get; private set; }

        /// <summary>
        /// Both constructors mark the args as programmatic input, so instances that protobuf-net
        /// builds through this constructor are marked as well.
        /// </summary>
        public MsgValueEventArgs()
        {
            MarkAsProgrammaticInput();
        }

        public MsgValueEventArgs(MsgEventArgs msgValue)
        {
            MsgValue = msgValue;
            MarkAsProgrammaticInput();
        }
    }
}
