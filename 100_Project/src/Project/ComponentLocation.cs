/*
 * Holds where a component runs: its component type, machine IP address string, network group name
 * and slot index. The constructor rejects a null, empty or whitespace IP address, but the public
 * setters accept any value afterwards.
 */
using System;
using PRIRORA.NetworkTypes;

namespace Project
{
    public class ComponentLocation
    {
        private ComponentType appType;
        private string networkGroupName;
        private uint slotIndex;
        private string machineIpAddr;

        public ComponentLocation(ComponentType appType, string machineIpAddr, string networkGroupName, uint slotIndex)
        {
            // Only the IP address is checked, so a null network group name is accepted as is.
            if (string.IsNullOrWhiteSpace(machineIpAddr))
                throw new InvalidOperationException("Bad IP address string");

            AppType = appType;
            MachineIpAddr = machineIpAddr;
            NetworkGroupName = networkGroupName;
            SlotIndex = slotIndex;
        }

        public ComponentType AppType
        {
            get { return appType; }
            set { appType = value; }
        }

        public string NetworkGroupName
        {
            get { return networkGroupName; }
            set { networkGroupName = value; }
        }

        public uint SlotIndex
        {
            get { return slotIndex; }
            set { slotIndex = value; }
        }

        public string MachineIpAddr
        {
            get { return machineIpAddr; }
            set { machineIpAddr = value; }
        }
    }
}
