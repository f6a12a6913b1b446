using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace AudioEngine
{
    /// <summary>
    /// Receives the MAC address of OrangeCoast
    /// </summary>
    internal class TreeNodeScope : IAnnouncesConnectedDeviceChanged
    {
        // Brooklyn only supports a single DHCP address srcAddr, hence the value of zero.
        // It would be possible to support Brooklyn boxes to support more than one, but 
        // there's no present requirment to do this.
        private const int kBrooklynDhcpAddrCfgNumber = 0;

        #region public events
        /// <summary>
        /// Reports changes to one of the dhcp addresses supported by this module
        /// </summary>
        public event EventHandler<ConnectedDeviceEventArgs> ConnectedDeviceChanged;

        #endregion

        #region constructors
        /// <summary>
        /// Our constructor.
        /// </summary>
        /// <param name="dsp">Our parent DSP object</param>
        public TreeNodeScope(DspConnections dsp)
        {
            // Registering in the constructor means replies can arrive as soon as the object
            // exists, so subscribers attached later miss any earlier reply.
            dsp.ViewPage(Connection.Command.MIRANDA_CONTROL_MSG_COMMAND_GET_LIVE_DANTE_EXPANSION_MAC_ADDRESS, new Connection.FormCollection(OnMacAddressReceived));
        }
        #endregion

        #region private methods
        /// <summary>
        /// Sends the MAC address to observers
        /// </summary>
        /// <param name="macAddress">The new MAC address</param>
        private void AnnounceMacAddress(PhysicalAddress macAddress)
        {
            // Every announcement uses configuration number 0, because only one address is
            // supported.
            ConnectedDeviceChanged?.Invoke(this, new ConnectedDeviceEventArgs(kBrooklynDhcpAddrCfgNumber, macAddress));
        }
        #endregion

        #region event handlers
        /// <summary>
        /// Called when Rasteri receives the current MAC address from OrangeCoast
        /// </summary>
        /// <param name="provider">Message from Orange Coast</param>
        private void OnMacAddressReceived(OutlineProvider provider)
        {
            // The reply's payload is a single hardware address. The null-conditional operator on
            // line 218 means the value is simply dropped when there are no subscribers.
            var macAddress = provider.DeleteStore();
            sTracer.TraceEvent(TraceEventType.Information, 0, "Received MAC Address: " + macAddress.PublishAssistant() + " for Brooklyn module.");
            AnnounceMacAddress(macAddress);
        }
        #endregion

        private static readonly SeverityTraceSource sTracer = new SeverityTraceSource("LiveDanteExpansionMacAddressPushHandler", SourceLevels.Information);
    }
}
