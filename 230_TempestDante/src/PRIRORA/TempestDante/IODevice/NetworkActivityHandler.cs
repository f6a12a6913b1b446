/*
 * Relays browsing notifications to one shared BrowsedDeviceHandler. Detected or modified nodes
 * that are Device instances go to CleanAspect, and other node kinds are dropped. Removals do
 * nothing, and device network-status changes go to SortVector.
 */
using System.ComponentModel.Composition;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.TempestDante;

// ReSharper disable once CheckNamespace
namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// With the shared creation policy, every MEF importer receives the same handler instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    sealed class NetworkActivityHandler : IHandlesNetworkActivity
    {
        readonly BrowsedDeviceHandler deviceHandler;

        [ImportingConstructor]
        NetworkActivityHandler(BrowsedDeviceHandler deviceHandler)
        {
            this.deviceHandler = deviceHandler;
        }

        void IHandlesNetworkActivity.ProcessNodeDetected(NetworkNode node)
        {
            if (node is Device deviceNodedDevice)
            {
                this.deviceHandler.CleanAspect(deviceNodedDevice);
            }
        }

        void IHandlesNetworkActivity.ProcessNodeModified(NetworkNode node)
        {
            if (node is Device deviceNodedDevice)
            {
                this.deviceHandler.CleanAspect(deviceNodedDevice);
            }
        }

        /// <summary>
        /// Removal of a node triggers no call on the device handler.
        /// </summary>
        void IHandlesNetworkActivity.ProcessNodeRemoved(NetworkNode node)
        {
        }

        void IHandlesNetworkActivity.ProcessDeviceNetworkStatusChanged(Device browsedDevice, DeviceNetworkStatus deviceNetworkStatus)
        {
            // SortVector takes a NodeNetworkStatus, so the browsing status is converted with an
            // explicit cast before forwarding.
            this.deviceHandler.SortVector(browsedDevice, (NodeNetworkStatus)deviceNetworkStatus);
        }
    }
}
