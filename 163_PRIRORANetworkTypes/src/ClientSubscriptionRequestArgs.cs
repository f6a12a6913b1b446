/*
 * Describes a client's subscription request to a server: a command, the server location the client
 * reported, and the client's endpoint details, with text and console output for diagnostics.
 */
using ProtoBuf;
using System;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [KnownType(typeof(ClientSubscriptionRequestArgs))]
    [DataContract]
    public class ClientSubscriptionRequestArgs
    {
        public ClientSubscriptionRequestArgs()
        {
        }

        [ProtoMember(1)]
        [DataMember]
        public ServerConnectionCommand Command { get; set; }
        
        [ProtoMember(2)]
        [DataMember]
        public ServerLocation ServerLocationFromClient { get; set; }

        [ProtoMember(3)]
        [DataMember]
        public EndpointConnectionData ClientDetails { get; set; }

        /// <summary>
        /// Reads three members of ClientDetails, so it throws NullReferenceException when
        /// ClientDetails is null.
        /// </summary>
        public override String ToString()
        {
            return String.Format("ClientName={0} ClientId={1} ClientType={2} Cmd={3}", ClientDetails.EndpointMachineName, ClientDetails.InstanceId, ClientDetails.EndpointType, Command);
        }

        /// <summary>
        /// Prints each field on its own line after preamble, then passes the client details a
        /// preamble two spaces longer so they appear indented beneath.
        /// </summary>
        public void Show(string preamble)
        {
            Console.WriteLine("{0}Command {1}", preamble, Command);
            Console.WriteLine("{0}Server Location From Client {1}", preamble, ServerLocationFromClient);
            Console.WriteLine("{0}Client Details:", preamble);
            ClientDetails.Show(preamble + "  ");
        }
    }
}
