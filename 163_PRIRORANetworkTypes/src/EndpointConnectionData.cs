/*
 * Describes one network endpoint as a record that protobuf-net and DataContract can serialize: its
 * component type, machine and user names, process id, addresses, instance id, index and
 * connectivity mode. ProtoInclude tags 100 and 101 let a field typed as this class carry a
 * ServerConnectionData or ConnectivityClientConnectionData and come back as that subtype. Equals
 * and GetHashCode rest only on machine name, component type and process id. DiagName, ToString and
 * Show produce diagnostic text.
 */
using ProtoBuf;
using PRIRORA.UtilsLib;
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [ProtoInclude(100, typeof(ServerConnectionData))]
    [ProtoInclude(101, typeof(ConnectivityClientConnectionData))]
    [KnownType(typeof(ConnectivityClientConnectionData)), KnownType(typeof(ServerConnectionData))]
    [DataContract]
    public class EndpointConnectionData
    {
        /// <summary>
        /// The value InstanceId holds until it is assigned, through the initializer on
        /// m_instanceId.
        /// </summary>
        public const int DefaultEndpointId = -1;

        /// <summary>
        /// Uses name as both machine name and user name and takes the process id from
        /// ProcessUtil.GetProcessId; EndpointNetworkComponentType is always set to the same fixed
        /// literal, whatever the arguments.
        /// </summary>
        public EndpointConnectionData(ComponentType type, String name)
        {
            EndpointType = type;
            EndpointNetworkComponentType = "Oh dear.";
            EndpointMachineName = name;
            EndpointUserName = name;
            EndpointProcessId = ProcessUtil.GetProcessId();
        }

        /// <summary>
        /// Copies every field of e, the private instance id included, so the copy equals e whenever
        /// both have the same runtime type; a null e throws NullReferenceException.
        /// </summary>
        public EndpointConnectionData(EndpointConnectionData e)
        {
            EndpointType = e.EndpointType;
            EndpointNetworkComponentType = e.EndpointNetworkComponentType;
            EndPointIpAddress = e.EndPointIpAddress;
            EndpointMachineName = e.EndpointMachineName;
            EndpointUserName = e.EndpointUserName;
            EndpointProcessId = e.EndpointProcessId;
            Address = e.Address;
            StatusMessage = e.StatusMessage;
            m_instanceId = e.m_instanceId;
            Index = e.Index;
            this.ConnectivityMode = e.ConnectivityMode;
            IsLocal = e.IsLocal;
        }

        /// <summary>
        /// Leaves the strings null and InstanceId at DefaultEndpointId, because field initializers
        /// run in every constructor.
        /// </summary>
        public EndpointConnectionData()
        {
        }

        public Boolean IsLocal
        {
            get { return m_isLocal; }
            set { m_isLocal = value; }
        }

        /// <summary>
        /// Tags number the fields in protobuf data, so changing any tag in this class breaks
        /// reading data written with the old numbers.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        private bool m_isLocal;

        [ProtoMember(2)]
        [DataMember]
        public ComponentType EndpointType { get; set; }

        [ProtoMember(3)]
        [DataMember]
        public String EndpointNetworkComponentType { get; set; }

        [ProtoMember(4)]
        [DataMember]
        public String EndpointMachineName { get; set; }

        [ProtoMember(5)]
        [DataMember]
        public String EndpointUserName { get; set; }

        [ProtoMember(6)]
        [DataMember]
        public int EndpointProcessId { get; set; }

        [ProtoMember(8)]
        [DataMember]
        public String EndPointIpAddress { get; set; }

        [ProtoMember(10)]
        [DataMember]
        public String StatusMessage { get; set; }

        [ProtoMember(11)]
        [DataMember]
        private int m_instanceId = DefaultEndpointId;
        public int InstanceId { get { return m_instanceId; } set { m_instanceId = value; } }

        [ProtoMember(12)]
        [DataMember]
        public String Address { get; set; }

        [ProtoMember(13)]
        [DataMember]
        public int? Index { get; set; }

        [ProtoMember(14)]
        [DataMember]
        public String ConnectivityMode { get; set; }

        /// <summary>
        /// Two records are equal only when their runtime types match exactly and the machine name
        /// (ordinal, case-sensitive), component type and process id all agree; every other field,
        /// including InstanceId, IsLocal and the addresses, is ignored.
        /// </summary>
        public bool Equals(EndpointConnectionData other)
        {
            if (other == null) { return false; }

            if (other.GetType() != this.GetType()) { return false; }

            return string.Equals(EndpointMachineName, other.EndpointMachineName, StringComparison.Ordinal)
                   && EndpointType == other.EndpointType
                   && EndpointProcessId == other.EndpointProcessId;
        }

        public override bool Equals(object obj)
        {
            if (obj == this) { return true; }

            return Equals(obj as EndpointConnectionData);
        }

        public override int GetHashCode()
        {
            // Must hash the same three fields as Equals; a null EndpointMachineName hashes as empty.
            int hash = (EndpointMachineName ?? string.Empty).GetHashCode();
            // Each step computes hash plus hash times 17 plus the next value, that is 18 times
            // hash plus the next value, wrapping on overflow in the default unchecked context; for
            // example a starting hash of 2 and an EndpointType hash of 3 gives 39.
            hash = hash + (hash * 17 + EndpointType.GetHashCode());
            hash = hash + (hash * 17 + EndpointProcessId.GetHashCode());
            return hash;
        }

        /// <summary>
        /// Builds a dash-joined label such as host-UnSet-5-LOCAL from the machine name, type,
        /// instance id and locality.
        /// </summary>
        public String DiagName()
        {
            return string.Format("{0}-{1}-{2}-{3}", this.EndpointMachineName, this.EndpointType, this.InstanceId, (this.IsLocal) ? "LOCAL" : "REMOTE");
        }

        /// <summary>
        /// Uses the shortened type name from ShortEnumName and prints a null Index as the text
        /// null.
        /// </summary>
        public override String ToString()
        {
            return String.Format("{0}_{1}:Id={2} PID={3} local={4} Idx={5} UsrNme={6}",
                this.EndpointMachineName, this.EndpointType.ShortEnumName(), this.InstanceId, this.EndpointProcessId, this.IsLocal, this.Index.HasValue ? this.Index.Value.ToString(CultureInfo.InvariantCulture) : "null", this.EndpointUserName);
        }

        /// <summary>
        /// Writes every field on its own line after preamble; because it is virtual, subtypes can
        /// override it to add lines.
        /// </summary>
        public virtual void Show(string preamble)
        {
            Console.WriteLine("{0}Is Local {1}", preamble, IsLocal);
            Console.WriteLine("{0}Endpoint Type {1}", preamble, EndpointType);
            Console.WriteLine("{0}Endpoint Network Component Type {1}", preamble, EndpointNetworkComponentType);
            Console.WriteLine("{0}Endpoint Machine Name \"{1}\"", preamble, EndpointMachineName);
            Console.WriteLine("{0}Endpoint User Name \"{1}\"", preamble, EndpointUserName);
            Console.WriteLine("{0}Endpoint Process ID {1}", preamble, EndpointProcessId);
            Console.WriteLine("{0}Endpoint IP Address [{1}]", preamble, EndPointIpAddress);
            Console.WriteLine("{0}Status Message \"{1}\"", preamble, StatusMessage);
            Console.WriteLine("{0}Instance ID {1}", preamble, InstanceId);
            Console.WriteLine("{0}Address \"{1}\"", preamble, Address);
            Console.WriteLine("{0}Index {1}", preamble, Index.HasValue ? Index.Value.ToString(CultureInfo.InvariantCulture) : "null");
            Console.WriteLine("{0}Connectivity Mode \"{1}\"", preamble, this.ConnectivityMode);
        }

    }
}
