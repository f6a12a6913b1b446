/*
 * Event data carrying one Redundancy value, set in the constructor and read-only to outside code.
 */
using PRIRORA.NetworkTypes.IODevice;
using System;

namespace PRIRORA.IODevice
{
    public class TreeNodeContextRegistryTree : EventArgs
    {
        public TreeNodeContextRegistryTree(Redundancy redundancy)
        {
            Redundancy = redundancy;
        }

        public Redundancy Redundancy { get; private set; }
    }
}
