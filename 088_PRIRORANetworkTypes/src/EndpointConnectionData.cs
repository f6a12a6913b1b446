/*
 * Describes one network endpoint (component type, machine and user name, process id, address,
 * status and related values) as a record that both DataContractSerializer and protobuf-net can
 * carry, with two subtypes registered for each serializer. The type-and-name constructor describes
 * the current process, the copy constructor duplicates every stored value, and the parameterless
 * one leaves defaults for the serializers to fill. Equality and hashing rest on machine name,
 * endpoint type and process id only, so records that differ just in status, address or index
 * compare equal.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// The ProtoInclude and ProtoMember numbers identify subtypes and fields on the wire. Changing
    /// one breaks reading earlier data, and a new member needs a number that neither attribute uses
    /// yet in this class.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ConnectivityClientConnectionData))]
    [KnownType(typeof(ConnectivityServerConnectionData))]
    [ProtoContract]
    [ProtoInclude(101, typeof(ConnectivityClientConnectionData))]
    [ProtoInclude(102, typeof(ConnectivityServerConnectionData))]
    public class EndpointConnectionData
    {
        /// <summary>
        /// Marks an unassigned instance id. m_instanceId starts at this value, so DiagName and
        /// ToString show -1 until InstanceId is set.
        /// </summary>
        public const int DefaultEndpointId = -1;

        [DataMember]
        [ProtoMember(1)]
        private bool m_isLocal;
        public bool IsLocal
        {
            get { return m_isLocal; }
            set { m_isLocal = value; }
        }

        [DataMember]
        [ProtoMember(11)]
        private int m_instanceId = EndpointConnectionData.DefaultEndpointId;

        /// <summary>
        /// The name serves as both machine and user name, and the process id is that of the running
        /// process. IP address, address, status, index and connectivity mode are left null, and the
        /// instance id stays -1.
        /// </summary>
        public EndpointConnectionData(ComponentType type, string name)
        {
            EndpointType = type;
            EndpointNetworkComponentType = "Oh dear.";
            EndpointMachineName = name;
            EndpointUserName = name;   // Default.  Not always true.
            EndpointProcessId = ProcessUtil.GetProcessId();
        }

        /// <summary>
        /// Copies every stored value, including the private instance id, with no null check on e.
        /// Every copied value is a string, an enum, an int, a bool or a nullable int, so the copy
        /// shares no mutable state with e.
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
            ConnectivityMode = e.ConnectivityMode;
            IsLocal = e.IsLocal;
        }

        /// <summary>
        /// Parameterless constructor is needed by the serializers; all strings stay null.
        /// </summary>
        public EndpointConnectionData()
        {
        }

        [DataMember]
        [ProtoMember(2)]
        public ComponentType EndpointType { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public string EndpointNetworkComponentType { get; set; }

        [DataMember]
        [ProtoMember(4)]
        public string EndpointMachineName { get; set; }

        [DataMember]
        [ProtoMember(5)]
        public string EndpointUserName { get; set; }

        [DataMember]
        [ProtoMember(6)]
        public int EndpointProcessId { get; set; }

        [DataMember]
        [ProtoMember(8)]
        public string EndPointIpAddress { get; set; }

        [DataMember]
        [ProtoMember(10)]
        public string StatusMessage { get; set; }

        public int InstanceId
        {
            get { return m_instanceId; }
            set
            {
                m_instanceId = value;
            }
        }

        [DataMember]
        [ProtoMember(12)]
        public string Address { get; set; }

        [DataMember]
        [ProtoMember(13)]
        public int? Index { get; set; }

        [DataMember]
        [ProtoMember(14)]
        // This never gets used for servers. Client connectivity modes, however, are a list of server ip address, its trailing ";1" if it's used, and host name.
        public string ConnectivityMode { get; set; }

        /// <summary>
        /// Returns false for null or for a different runtime type, so a base instance never equals
        /// a subclass instance with the same values. Otherwise it compares the machine name by
        /// exact ordinal match, then the endpoint type and the process id.
        /// </summary>
        public bool Equals(EndpointConnectionData other)
        {
            if (other == null)
            {
                return false;
            }

            if (other.GetType() != GetType())
            {
                return false;
            }

            return string.Equals(EndpointMachineName, other.EndpointMachineName, StringComparison.Ordinal)
                   && EndpointType == other.EndpointType
                   && EndpointProcessId == other.EndpointProcessId;
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }

            return Equals(obj as EndpointConnectionData);
        }


        /// <summary>
        /// Uses the same three fields as Equals so equal objects hash alike; a null
        /// EndpointMachineName, as after the parameterless constructor, hashes as empty. Arithmetic wraps
        /// silently on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            // h2 works out to h1 * 18 plus the type hash. For example, a machine hash of 1, a type
            // hash of 2 and process id 3 give h2 = 20 and a result of 20 * 18 + 3 = 363.
            int h1 = (EndpointMachineName ?? string.Empty).GetHashCode();
            int h2 = h1 + ((h1 * 17) + EndpointType.GetHashCode());
            return h2 + ((h2 * 17) + EndpointProcessId.GetHashCode());
        }

        /// <summary>
        /// Produces machine-type-instance-LOCAL or REMOTE. With an unassigned id the instance part
        /// is -1, which gives a double dash, as in name-type--1-LOCAL.
        /// </summary>
        public string DiagName()
        {
            return string.Format("{0}-{1}-{2}-{3}",
                EndpointMachineName, EndpointType, InstanceId, IsLocal ? "LOCAL" : "REMOTE");
        }

        public override string ToString()
        {
            // Use ShortEnumName() so we don't have the hassle of pulling in the lengthy and incomprehensible description()
            // that is still hanging around in the ordering blocks.
            return string.Format(
                "{0}_{1}:Id={2} PID={3} local={4} Idx={5} UsrNme={6}",
                EndpointMachineName, ComponentTypeEx.ShortEnumName(EndpointType), InstanceId,
                EndpointProcessId, IsLocal, Index == null ? "null": Index.Value.ToString(CultureInfo.InvariantCulture),
                EndpointUserName);
        }


        // Just to help diagnose problems with this class.
        public virtual void Show(string preamble)
        {
            // Writes one console line per field, each prefixed by preamble. String values are
            // quoted and the IP address is bracketed, so a null string prints as empty quotes or
            // brackets.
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
            Console.WriteLine("{0}Index {1}", preamble, Index == null? "null": Index.Value.ToString(CultureInfo.InvariantCulture));
            Console.WriteLine("{0}Connectivity Mode \"{1}\"", preamble, this.ConnectivityMode);
        }
    }
}
