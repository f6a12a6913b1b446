/*
 * Event payload naming a server by IP address together with the connectivity command for it. Both
 * properties have public setters, and CanBeConsideredImmutable returns false.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class ServerConnectionChangeValueEventArgs : ValueEventArgs
    {
        public override bool CanBeConsideredImmutable
        {
            get { return false; }  // could be, but the payload is not.
        }

        public ServerConnectionChangeValueEventArgs()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public string ServerIpAddress { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public ServerConnectivityCommand Command { get; set; }
    }
}
