/*
 * Carries the identity of one network client (component type, machine name, network group and
 * index, process id, MAC address) as a serializable value with a copy constructor and a short text
 * form.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
    [Serializable]
    public class ClientDetails
    {
        /// <summary>
        /// Marks a ProcessId that is not known; the protected constructor assigns it.
        /// </summary>
        public  const int UnknownProcessId = -1;

        /// <summary>
        /// Leaves every string empty rather than null and the process id unknown; Type and
        /// NetworkIndex keep their defaults.
        /// </summary>
        protected ClientDetails()
        {
            NetworkGroup = "";
            MachineName = "";
            MacAddress = "";
            ProcessId = UnknownProcessId;
        }

        public ClientDetails(ComponentType appType,string machineName,string networkGroup,uint networkIndex,int processId)
        {
            Type = appType;
            MachineName = machineName;
            NetworkGroup = networkGroup;
            NetworkIndex = networkIndex;
            ProcessId = processId;
        }
        public ClientDetails(ClientDetails other)
        {
            Type = other.Type;
            MachineName = other.MachineName;
            NetworkGroup = other.NetworkGroup;
            NetworkIndex = other.NetworkIndex;
            ProcessId = other.ProcessId;
        }
        public ComponentType Type  { get; set; }

        public string MachineName  { get; set; }

        public string MacAddress  { get; set; }

        public int ProcessId  { get; set; }

        public uint NetworkIndex  { get; set; }

        public string NetworkGroup  { get; set; }

        public override string ToString()
        {
             // Example: machine PC1, type AudioServer, group G, index 3 gives "PC1:AudioServer
             // NetGp=G NetIdx=3"; process id and MAC address are not shown.
             return string.Format("{0}:{1} NetGp={2} NetIdx={3}",MachineName, Type,NetworkGroup, NetworkIndex);
        }
    }
}
