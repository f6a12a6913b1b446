/*
 * Event arguments carrying one PhysicalAddress, set at construction and read-only afterwards.
 */
using System;
using System.Net.NetworkInformation;


namespace PRIRORA.NetworkTypes.IODevice
{
    public class PhysicalAddressEventArgs : EventArgs
    {
        public PhysicalAddressEventArgs(PhysicalAddress physicalAddress)
        {
            PhysicalAddress = physicalAddress;
        }

        public PhysicalAddress PhysicalAddress { get; }
    }
}
