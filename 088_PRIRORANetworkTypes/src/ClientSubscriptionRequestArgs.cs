using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Conveys relevant information about a ClientConnect or ClientSpecialConnect.
    /// </summary>
    [DataContract]
    [ProtoContract]
    [KnownType(typeof(ClientSubscriptionRequestArgs))]
    public class ClientSubscriptionRequestArgs 
    {
        /// <summary>
        /// The command to send to each client.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public ServerConnectionCommand Command { get; set; }

        /// <summary>
        /// The server location that the client provided when sending the lifecycle message.  Note: This may
        /// differ from the actual server location on the server because of hostname aliasing.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public ServerLocation ServerLocationFromClient { get; set; }

        /// <summary>
        /// The ClientConnectData for this client.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        public EndpointConnectionData ClientDetails { get; set; }

        /// <summary>
        /// Parameterless constructor for the serializers. ClientDetails stays null until it is set.
        /// </summary>
        public ClientSubscriptionRequestArgs()
        {
        }

        public override string ToString()
        {
            // ClientDetails must be set before this is called, because it is dereferenced without
            // a check.
            return $"ClientName={ClientDetails.EndpointMachineName} ClientId={ClientDetails.InstanceId} ClientType={ClientDetails.EndpointType} Cmd={Command}";
        }

        /// <summary>
        /// Writes to the console. Each line is prefixed with preamble, and the client details are
        /// indented two more spaces.
        /// </summary>
        public void Show(string preamble)
        {
            Console.WriteLine($"{preamble}Command {Command}");
            Console.WriteLine($"{preamble}Server Location From Client {ServerLocationFromClient}");
            Console.WriteLine($"{preamble}Client Details:");
            // Throws if ClientDetails is null.
            ClientDetails.Show(preamble + "  ");
        }
    }
}
