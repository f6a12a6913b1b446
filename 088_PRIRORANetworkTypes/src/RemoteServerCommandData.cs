/*
 * A connectivity command aimed at a remote server. It adds a server command and an optional
 * password to the base target address and component type.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class RemoteServerCommandData : RemoteMachineCommandData
    {
        /// <summary>
        /// machine must be non-null, because the base constructor reads its address and component
        /// type.
        /// </summary>
        public RemoteServerCommandData(RemoteMachineData machine, ServerConnectivityCommand cmd, string name) : base(machine)
        {
            ConnectionCommand = cmd;
            Name              = name;
        }

        public RemoteServerCommandData(string machineIpAddr, string machineCompType, ServerConnectivityCommand cmd, string name) : base(machineIpAddr, machineCompType)
        {
            ConnectionCommand = cmd;
            Name              = name;
        }

        public RemoteServerCommandData()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public ServerConnectivityCommand ConnectionCommand { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public string ConnectionPassword { get; set; }

        public override string ToString()
        {
            // Unlike the base ToString, this leaves out Name and starts with the address.
            return string.Format("{0} {1} {2}", MachineIpAddr, MachineComponentType, ConnectionCommand);
        }
    }
}
