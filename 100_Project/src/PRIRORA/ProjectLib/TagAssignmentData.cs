/*
 * Holds one client's tag assignment: its component type, network group, slot index, machine IP
 * address and process ID. Every field except the IP address is fixed at construction, and the IP
 * address stays settable so an existing entry can be moved to a new address.
 */
using System;

using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
    public class TagAssignmentData
    {
        private readonly ComponentType appType;
        private readonly string networkGroupName;
        private readonly uint slotIndex;
        private string machineIpAddr;
        private readonly int appProcessId;


        /// <summary>
        /// Only a null, empty or whitespace IP address is rejected; the default process ID of -1 is
        /// stored as given.
        /// </summary>
        public TagAssignmentData(ComponentType appType, string ipAddr, string networkGroup, uint slotIndex, int processId = -1)
        {
            if (string.IsNullOrWhiteSpace(ipAddr))
            {
                throw new InvalidOperationException("Bad IP address string");
            }

            this.appType = appType;
            MachineIpAddr = ipAddr;
            networkGroupName = networkGroup;
            this.slotIndex = slotIndex;
            appProcessId = processId;
        }

        public ComponentType AppType { get { return appType; } }
        public string NetworkGroupName { get { return networkGroupName; } }
        public uint SlotIndex { get { return slotIndex; } }
        public string MachineIpAddr { get { return machineIpAddr; } set { machineIpAddr = value; } }
        public int AppProcessId { get { return appProcessId; } }
    }
}
