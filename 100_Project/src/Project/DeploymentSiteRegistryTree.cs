/*
 * Holds the mutable description of one deployment: its app type, machine address, network group
 * name and slot index. Only the constructor validates anything, and it checks only the address.
 * Every property can later be set to any value, including a null or blank address.
 */
using PRIRORA.NetworkTypes;
using System;
namespace Project
{
    /// <summary>
    /// Container for the assignable quantities that may be associated with a deployed application
    /// and held in a <see cref="System.Collections.Generic.Dictionary{TKey,TValue}"/> keyed by a tag string.
    /// </summary>
    public class DeploymentSiteRegistryTree
    {
        private ComponentType appType;
        private string networkGroupName;
        private uint slotIndex;
        private string machineIpAddr;

        public DeploymentSiteRegistryTree(ComponentType appType, string machineIpAddr, string networkGroupName, uint slotIndex) {
            // Null, empty or whitespace-only addresses are rejected with InvalidOperationException
            // before any field is set.
            if (string.IsNullOrWhiteSpace(machineIpAddr)) {
                throw new InvalidOperationException("Bad IP address string");
            }
            AppType = appType;
            MachineIpAddr = machineIpAddr;
            NetworkGroupName = networkGroupName;
            SlotIndex = slotIndex;
        }

        public ComponentType AppType {
            get {
                return appType;
            }
            set {
                appType = value;
            }
        }
        public string NetworkGroupName {
            get {
                return networkGroupName;
            }
            set {
                networkGroupName = value;
            }
        }
        public uint SlotIndex {
            get {
                return slotIndex;
            }
            set {
                slotIndex = value;
            }
        }
        /// <summary>
        /// The setter has no check, and DisconnectDialog in the tag registry rewrites this value in
        /// place.
        /// </summary>
        public string MachineIpAddr {
            get {
                return machineIpAddr;
            }
            set {
                machineIpAddr = value;
            }
        }
    }
}
