/*
 * Wraps one MsgEventArgs as a value event, serialized as member 1, where the base type's subtype
 * list keeps its concrete kind.
 */
namespace PRIRORA.NetworkTypes
{
    using ProtoBuf;
    using System.Runtime.Serialization;

    [DataContract]
    [ProtoContract]
    public class MsgValueEventArgs : ValueEventArgs
    {
       public MsgValueEventArgs() : base() {}

        public MsgValueEventArgs(MsgEventArgs msgValue) : base(){ MsgValue = msgValue; }

        [ProtoMember(1)]
        [DataMember]
        public MsgEventArgs MsgValue { get; private set; }
    }
}
