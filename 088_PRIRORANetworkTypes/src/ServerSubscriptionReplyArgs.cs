using System;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    // Note: This is used by client and server, but we cannot implement it as ValueEventArgs because
    //       that is immutable once created, which creates all sorts of problems in conversion code, so
    //       we allow the ClientId to be set.

    [DataContract]
    [KnownType(typeof(ServerSubscriptionReplyArgs))]
    [ProtoContract]
    public class ServerSubscriptionReplyArgs
    {
        /// <summary>
        /// Protobuf tags are out of declaration order (5 before 3); the numbers, not the order,
        /// define the wire format.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public int ClientId { get; set; } // Identifies the <server, client> pair. Set by the server

        [DataMember]
        [ProtoMember(2)]
        public ServerConnectionStatus ServerStatus { get; set; }

        // this is the server name.
        [DataMember]
        [ProtoMember(5)]
        public string ServerMachineName { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public string ServerMessage { get; set; }

        // This is the physical MAC address of the server. We okay it for use with Wake-on-LAN
        // when we discover it with the Identify process.
        [DataMember]
        [ProtoMember(4)]
        public string ServerMacAddress { get; set; }

        /// <summary>
        /// Client id starts as the unassigned endpoint id until the server sets it; message starts
        /// empty so ToString prints '' rather than a null.
        /// </summary>
        public ServerSubscriptionReplyArgs()
        {
            ServerMessage = "";
            ClientId = EndpointConnectionData.DefaultEndpointId;
        }

        public override string ToString()
        {
            return string.Format("ID:{0} Status:{1} Server:{2} Message='{3}'", ClientId, ServerStatus,
               ServerMachineName, ServerMessage);
        }

        // We show this to help diagnostics
        public void Show(string preamble)
        {
            Console.WriteLine("{0}Client ID {1}", preamble,  ClientId);
            Console.WriteLine("{0}Server Status {1}", preamble, ServerStatus);
            Console.WriteLine("{0}Server Message {1}", preamble, ServerMessage);
            Console.WriteLine("{0}Server MAC Address {1}", preamble, ServerMacAddress);
            Console.WriteLine("{0}Server Machine Name {1}", preamble, ServerMachineName);
        }
    }
}
