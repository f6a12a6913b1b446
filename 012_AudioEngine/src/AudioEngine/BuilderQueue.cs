using System;
using System.Diagnostics;
using System.Net.NetworkInformation;

using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.IODevice;

namespace AudioEngine
{
    /// <summary>
    /// Blacklight class which determines when the Blacklight device have loaded and provides MAC addresses
    /// </summary>
    internal class LiveDanteExpansionMonitor : IAnnouncesConnectedDeviceChanged
    {
        /// <summary>
        /// Always reports the MAC address against device index 0, so only one module is
        /// represented.
        /// </summary>
        private const int DeviceIndex = 0;

        /// <summary>
        /// Message id this handler registers for on the DSP connections; it must match the id the
        /// module sends its MAC address with.
        /// </summary>
        private const int MacAddressMessageId = 89;

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("LiveDanteExpansionMacAddressPushHandler", SourceLevels.Information);

        /// <summary>
        /// Constructor. Initialise Push Handler method variables
        /// </summary>
        public LiveDanteExpansionMonitor(DspConnections connections)
        {
            // Registration happens in the constructor, so messages can arrive as soon as
            // construction finishes, possibly before any ConnectedDeviceChanged subscriber is
            // attached.
            connections.ShowBitmap(
                MacAddressMessageId, OnMacAddress);
        }

        /// <summary>
        /// Method to receive the Brooklyn module's MAC address
        /// </summary>
        /// <param name="subject">A byte stream containing the MAC address</param>
        private void OnMacAddress(ConnectionConverter subject)
        {
            // Each message raises the event, even when the address is the same as the last one
            // received.
            var macAddress = PhysicalAddressExtensions.ToPhysicalAddress(subject);

            Log.TraceEvent(TraceEventType.Information, 0,
                $"Received MAC Address: {macAddress.ToNetStr()} for Brooklyn module.");
            RaiseConnectedDeviceChanged(macAddress);
        }

        /// <summary>
        /// The event raised when there is back end status information to be acted on,
        /// in this case the back end is the Brooklyn Network module
        /// </summary>
        public event EventHandler<ConnectedDeviceEventArgs> ConnectedDeviceChanged;


        /// <summary>
        /// Method to pass a mac address object raised by the back end to the assigner displays
        /// which in turn raises the front end to the Brooklyn assigner device
        /// </summary>
        /// <param name="macAddress">Physical address of Dante module</param>
        private void RaiseConnectedDeviceChanged(PhysicalAddress macAddress)
        {
            // With no subscribers the address is dropped; nothing is cached for handlers attached
            // later.
            ConnectedDeviceChanged?.Invoke(this, new ConnectedDeviceEventArgs(DeviceIndex, macAddress));
        }
    }
}
