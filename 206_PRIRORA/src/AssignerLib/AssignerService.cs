using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Assigner service connection information. This is the client details private message sent to the Assigner and the server location provided by the Assigner
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class AssignerServiceDetails
    {
        /// <summary>
        /// Both values are data members, so they are carried when this object is serialized as a
        /// data contract.
        /// </summary>
        private string m_endpointMacAddress, m_endpointMachineName;

        /// <summary>
        /// Creates a default assigner service details
        /// </summary>
        public AssignerServiceDetails()
        {
        }

        /// <summary>
        /// Based on the MAC address of the client.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string EndpointMacAddress
        {
            get
            {
                return m_endpointMacAddress;
            }
            set
            {
                m_endpointMacAddress = value;
            }
        }

        /// <summary>
        /// Has the same value as the proxy name subscribed with.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string EndpointMachineName
        {
            get
            {
                return m_endpointMachineName;
            }
            set
            {
                m_endpointMachineName = value;
            }
        }

        /// <summary>
        /// Outputs all information.
        /// </summary>
        /// <param name="preamble">Preceeds all information output.</param>
        public void Show(string preamble)
        {
            // Null values print as empty text after the label.
            Console.WriteLine("{0}EndpointMacAddress {1}", preamble, this.EndpointMacAddress);
            Console.WriteLine("{0}EndpointMachineName {1}", preamble, this.EndpointMachineName);
        }
    }

    /// <summary>
    /// This class describes the connection state and current location of the Assigner as viewed from the client's perspective. This may be
    /// underfined until a connection has been established with the Assigner.
    /// </summary>
    public class ServiceConnectionInfo
    {
        /// <summary>
        /// Location and both detail objects are fixed at construction; only status and message
        /// change afterwards.
        /// </summary>
        private readonly ServerLocation m_serverLocation;
        private ServerConnectionStatus m_serverStatus;
        private string m_serverMessage;
        private readonly AssignerServiceDetails m_serverDetails;
        private readonly EndpointConnectionData m_clientDetails; 

        /// <summary>
        /// Creates a service information instance based on the client details and with the given server location.
        /// </summary>
        /// <param name="clientDetails">Client connection details.</param>
        /// <param name="serverLocation">Given server location.</param>
        public ServiceConnectionInfo(EndpointConnectionData clientDetails, ServerLocation serverLocation)
        {
            // Server details always start as a fresh, empty instance, so the getter never returns
            // null.
            m_serverDetails = new AssignerServiceDetails();
            m_clientDetails = clientDetails;
            m_serverLocation = serverLocation;
        }

        /// <summary>
        /// The current server location.
        /// </summary>
        public ServerLocation ServerLocation
        {
            get
            {
                return m_serverLocation;
            }
        }

        /// <summary>
        /// The Assigner server status. This may be machine sync, service sync or down, and may be explicitly provided by the Assigner for, say, maintenance.
        /// </summary>
        public ServerConnectionStatus ServerStatus
        {
            get
            {
                return m_serverStatus;
            }
            set
            {
                m_serverStatus = value;
            }
        }

        /// <summary>
        /// The Assigner service message, for example 'Down for maintenance until 11.30 am 10/2/2010'
        /// </summary>
        public string ServerMessage
        {
            get
            {
                return m_serverMessage;
            }
            set
            {
                m_serverMessage = value;
            }
        }

        /// <summary>
        /// The assigner server details.
        /// </summary>
        public AssignerServiceDetails ServerDetails
        {
            get
            {
                return m_serverDetails;
            }
        }

        /// <summary>
        /// The client details.
        /// </summary>
        public EndpointConnectionData ClientDetails
        {
            get
            {
                return m_clientDetails;
            }
        }
        /// <summary>
        /// Outputs all information to the standard output.
        /// </summary>
        /// <param name="preamble">Preceeds each output line.</param>
        public void Show(string preamble)
        {
            // Show needs non-null client details from the constructor, because line 166 calls Show
            // on them.
            Console.WriteLine("{0}Server location {1}", preamble, this.ServerLocation);
            Console.WriteLine("{0}Server connection status {1}", preamble, this.ServerStatus);
            Console.WriteLine("{0}Server message \"{1}\"", preamble, this.ServerMessage);
            Console.WriteLine("{0}Server details:", preamble);
            // Nested details are indented two more spaces than this object's own lines.
            this.ServerDetails.Show(preamble + "  ");
            Console.WriteLine("{0}Client details:", preamble);
            this.ClientDetails.Show(preamble + "  ");
        }
    }
}
