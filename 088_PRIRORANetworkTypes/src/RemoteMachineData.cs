/*
 * Abstract base for a remote machine record holding name, IP address, component type, status,
 * network group and the commands the machine accepts. These values are set in a constructor and
 * have only private setters afterwards. Client and server subclasses are registered for both
 * serializers, and ToString condenses the record, listing each command only by name.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    // Class to represent a remote machine, likely on the same network
    [DataContract]
    [KnownType(typeof(RemoteClientData))]
    [KnownType(typeof(RemoteServerData))]
    [ProtoContract]
    [ProtoInclude(100, typeof(RemoteClientData))]
    [ProtoInclude(101, typeof(RemoteServerData))]
    public abstract class RemoteMachineData
    {
        /// <summary>
        /// Stores cmds as given, with no copy and no null check, so later changes to the caller's
        /// list show in Commands.
        /// </summary>
        protected RemoteMachineData(string name, string ipAddress, string networkComponentType, string statusInfo,
            string networkGroup, List<RemoteMachineCommandData> cmds)
        {
            Name = name;
            IpAddress = ipAddress;
            NetworkComponentType = networkComponentType;
            StatusInfo = statusInfo;
            NetworkGroup = networkGroup;
            Commands = cmds;
        }

        protected RemoteMachineData()
        {
            // Gives a default-constructed record a non-null, empty Commands list.
            Commands = new List<RemoteMachineCommandData>();
        }

        [DataMember]
        [ProtoMember(1)]
        public string Name { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public string IpAddress { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public string NetworkComponentType { get; private set; }

        [DataMember]
        [ProtoMember(4)]
        public string StatusInfo { get; private set; }

        [DataMember]
        [ProtoMember(5)]
        public string NetworkGroup { get; private set; }

        [DataMember]
        [ProtoMember(6)]
        public List<RemoteMachineCommandData> Commands { get; private set; }

        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations",
            Justification = "Just for diagnostics")]
        public override string ToString()
        {
            var cmdBuilder = new StringBuilder();
            // Commands must be non-null here. Each name is padded by a space on both sides, so
            // commands A and B give " A  B ".
            foreach (var cmd in Commands)
            {
                cmdBuilder.Append(" " + cmd.Name + " ");
            }

            return string.Format("Name:\"{0}\" IP:[{1}] Component:[{2}] Status:\"{3}\" cmds[{4}]", Name, IpAddress,
                NetworkComponentType, StatusInfo, cmdBuilder);
        }
    }
}
