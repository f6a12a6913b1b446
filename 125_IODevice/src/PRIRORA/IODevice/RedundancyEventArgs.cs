/*
 * Event data carrying one Redundancy value, fixed at construction because the setter is private.
 */
using System;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice
{
    public class RedundancyEventArgs : EventArgs
    {
        private Redundancy redundancy;

        public RedundancyEventArgs(Redundancy redundancy)
        {
            Redundancy = redundancy;
        }

        public Redundancy Redundancy
        {
            get => redundancy;
            private set => redundancy = value;
        }
    }
}
