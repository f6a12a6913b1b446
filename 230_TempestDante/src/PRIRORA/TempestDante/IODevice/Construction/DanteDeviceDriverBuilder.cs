using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Listens for network activity and starts updating or building device drivers for devices that are detected or modified.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class DanteDeviceDriverBuilder : IHandlesNetworkActivity
    {
        /// <summary>
        /// Updates or builds the Dante device drivers of browsed devices
        /// </summary>
        private readonly GlobalDanteDeviceDriversBuilder m_dispatcher;

        [ImportingConstructor]
        private DanteDeviceDriverBuilder(GlobalDanteDeviceDriversBuilder dispatcher)
        {
            m_dispatcher = dispatcher;
        }

        #region - IHandlesNetworkActivity implementation-

        /// <remarks>
        /// This implementation of the <see cref="IHandlesNetworkActivity"/> interface is responsible for dealing
        /// with a newly-found device and making sure that the device driver(s) model the network device
        /// properly; this means that the device driver(s) assigned to model the device are updated if they
        /// can be, and new device driver(s) are built if they cannot.
        /// </remarks>
        void IHandlesNetworkActivity.ProcessNodeDetected(NodeSpecification nodeSpecification)
        {
            // Nodes that do not describe a device are ignored.
            if (nodeSpecification.SpecifiesDevice)
            {
                m_dispatcher.UpdateOrBuildDeviceDrivers(nodeSpecification.Device);
            }
        }

        /// <remarks>
        /// This implementation of the <see cref="IHandlesNetworkActivity"/> interface is responsible for dealing
        /// with a newly-modified device and making sure that the device driver(s) modeling the device
        /// are updated to properly model the device; this may or may not require building new 
        /// device driver(s), dependent on the change to the device that was found.
        /// </remarks>
        void IHandlesNetworkActivity.ProcessNodeModified(NodeSpecification nodeSpecification)
        {
            if (nodeSpecification.SpecifiesDevice)
            {
                // A modified device takes the same update-or-build path as a newly detected one,
                // so the updater must cope with both.
                m_dispatcher.UpdateOrBuildDeviceDrivers(nodeSpecification.Device);
            }
        }

        /// <summary>
        /// Removed nodes leave their drivers in place; removal is not handled here.
        /// </summary>
        void IHandlesNetworkActivity.ProcessNodeRemoved(NodeSpecification nodeSpecification)
        {
            // explicit, no-op implementation
        }
        #endregion
    }
} // End namespace
