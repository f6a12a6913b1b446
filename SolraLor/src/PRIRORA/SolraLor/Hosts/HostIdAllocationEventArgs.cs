using System;

namespace PRIRORA.SolraLor.Hosts
{
    /// <summary>
    /// Tells of a host id given out or given up.
    /// </summary>
    public class HostIdAllocationEventArgs : EventArgs
    {
        public HostIdAllocationEventArgs(HostID hostId)
        {
            HostId = hostId;
        }

        public HostID HostId { get; private set; }
    }
}
