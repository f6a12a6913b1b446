/*
 * Adds a serializable user name to the remote machine data.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [DataContract]
    public class RemoteClientData : RemoteMachineData
    {
        public RemoteClientData()
        {
        }

        [ProtoMember(1)]
        [DataMember]
        public string UserName { get; set; }
    }
}
