/*
 * Abstract base for commands aimed at a remote machine. Each command carries a target IP address,
 * a component type string and a name, and the client and server subclasses are registered for both
 * serializers under protobuf tags 100 and 101.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    // Class to represent a command for a remote machine, likely on the same network
    [DataContract]
    [KnownType(typeof(RemoteClientCommandData))]
    [KnownType(typeof(RemoteServerCommandData))]
    [ProtoContract]
    [ProtoInclude(100, typeof(RemoteClientCommandData))]
    [ProtoInclude(101, typeof(RemoteServerCommandData))]
    public abstract class RemoteMachineCommandData
    {
        /// <summary>
        /// Copies the target from an existing machine record, so data must be non-null.
        /// </summary>
        protected RemoteMachineCommandData(RemoteMachineData data)
        {
            MachineIpAddr       = data.IpAddress;
            MachineComponentType= data.NetworkComponentType;
        }

        protected RemoteMachineCommandData(string ipAddr, string compType)
        {
            MachineIpAddr       = ipAddr;
            MachineComponentType= compType;
        }

        protected RemoteMachineCommandData()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public string MachineIpAddr { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public string MachineComponentType { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public string Name { get; protected set; }

        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        public override string ToString()
        {
            // Plain concatenation turns null parts into empty text. For example, a command with no
            // name starts with a space.
            return Name + " " + MachineIpAddr + " " + MachineComponentType;
        }
    }
}
