using System;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// A device which has redundancy
    /// </summary>
    public interface IHasRedundancy : IDiagnosticComponent
    {
        /// <summary>
        /// Indicates that a change in redundancy has occurred.
        /// </summary>
        event EventHandler<RedundancyEventArgs> RedundancyChanged;

        /// <summary>
        /// Get the index which will distinguish the driver to a company-wide unique device.
        /// </summary>
        int GlobalIndex { get; }

        /// <summary>
        /// Update the broadcast redundancy state.
        /// </summary>
        /// <param name="newRedundancyStatus">New redundancy status</param>
        void UpdateRedundancyStatus( RedundancyStatus newRedundancyStatus );

        /// <summary>
        /// Get any redundancy indicated on the device.
        /// </summary>
        Redundancy Redundancy { get; }
    }
}
