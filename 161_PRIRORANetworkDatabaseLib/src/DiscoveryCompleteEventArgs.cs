using System;

namespace PRIRORA.NetworkDatabaseLib
{
    /// <summary>
    /// Arguments for a discovery pass complete event
    /// </summary>
    public class DiscoveryCompleteEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a DiscoveryCompleteEventArgs
        /// </summary>
        /// <param name="discoveryPassType">the type of discovery pass that has completed</param>
        public DiscoveryCompleteEventArgs(DiscoveryPassType discoveryPassType)
        {
            // An immutable payload: the pass type is fixed when the event is raised.
            DiscoveryPassType = discoveryPassType;
        }

        /// <summary>
        /// The type of discovery pass that has completed
        /// </summary>
        public DiscoveryPassType DiscoveryPassType { get; }
    }
}
