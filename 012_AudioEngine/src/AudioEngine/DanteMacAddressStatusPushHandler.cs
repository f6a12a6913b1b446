using System;
using System.Net.NetworkInformation;
using System.Diagnostics;

using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace AudioEngine {
    /// <summary>
    /// Handles Dante expansion MAC address push messages and announces the connected device.
    /// </summary>
    internal class DanteMacAddressStatusPushHandler : IAnnouncesConnectedDeviceChanged
    {
        #region Ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="DanteMacAddressStatusPushHandler"/> class.
        /// </summary>
        /// <param name="dspConnections">DSP connections.</param>
        public DanteMacAddressStatusPushHandler(DspConnections dspConnections) {
            // Each MAC address push is announced to listeners as is, with no check for a repeated
            // address.
            dspConnections.SaveEditor((ushort)MessageIds.DanteExpansionMacAddress,
                HandleDanteExpansionMacAddressPushMessage);
        }
        #endregion

        #region Fields
        /// <summary>
        /// Unit index reported with the connected device.
        /// </summary>
        private const int UNIT_INDEX = 0;

        private static readonly SeverityTraceSource mLiveDanteMacAddressPushHandlerTs = new SeverityTraceSource("LiveDanteExpansionMacAddressPushHandler", SourceLevels.Information);
        #endregion

        /// <summary>
        /// Handles the Dante expansion MAC address push message.
        /// </summary>
        /// <param name="settings">Dante expansion MAC address message.</param>
        private void HandleDanteExpansionMacAddressPushMessage(PluginSettings settings) {
            var lMacAddress = settings.BuildAssistant();
            mLiveDanteMacAddressPushHandlerTs.TraceEvent(TraceEventType.Information, 0, "Received MAC Address: " + lMacAddress.FindStore() + " for Brooklyn module.");

            AnnounceConnectedDeviceChanged(lMacAddress);
        }

        #region Events

        /// <summary>
        /// Occurs when ConnectedDeviceChanged.
        /// </summary>
        public event EventHandler<ConnectedDeviceEventArgs> ConnectedDeviceChanged;

        /// <summary>
        /// Raises the <see cref="ConnectedDeviceChanged" /> event.
        /// </summary>
        /// <param name="newAddress">The MAC address of the connected device.</param>
        private void AnnounceConnectedDeviceChanged(PhysicalAddress newAddress) {
            var lConnectedDeviceChangedRef = ConnectedDeviceChanged;
            // A null-conditional call on a local copy, so an unsubscribe at the same moment cannot
            // cause a null reference.
            lConnectedDeviceChangedRef?.Invoke(this, new ConnectedDeviceEventArgs(UNIT_INDEX, newAddress));
        }
        #endregion
    }
}
