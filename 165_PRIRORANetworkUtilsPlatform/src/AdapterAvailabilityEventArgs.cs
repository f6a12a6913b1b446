/*
 * Event data carrying one read-only flag that says whether a network adapter is available.
 */
using System;

namespace PRIRORA.NetworkUtils.Platform
{
    public class AdapterAvailabilityEventArgs : EventArgs
    {
        public AdapterAvailabilityEventArgs(bool adapterAvailable)
        {
            AdapterAvailable = adapterAvailable;
        }

        public bool AdapterAvailable { get; }
    }
}
