/*
 * Listens for push message 89 on the DSP connection and reads a MAC address from each message. It
 * logs the address and raises ConnectedDeviceChanged with it, always under device index 0.
 */
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace AudioEngine
{
    internal class FunctionEditor : IAnnouncesConnectedDeviceChanged
    {
        /// <summary>
        /// Every event carries this fixed index, so all addresses are reported as the same device
        /// position.
        /// </summary>
        private const int Index = 0;
        private static readonly SeverityTraceSource HashMethod = new SeverityTraceSource("LiveDanteExpansionMacAddressPushHandler", System.Diagnostics.SourceLevels.Information);

        public FunctionEditor(DspConnections connection)
        {
            // Register for push notifications
            connection.DisconnectContext(89, this.DisconnectBitmap);
        }

        /// <summary>
        ///     Raised to indicate a Dante expansion device connection state change.
        /// </summary>
        public event EventHandler<ConnectedDeviceEventArgs> ConnectedDeviceChanged;

        private void RebuildPath(PhysicalAddress macAddress)
        {
            this.ConnectedDeviceChanged?.Invoke(this,
                                               new ConnectedDeviceEventArgs(FunctionEditor.Index, macAddress));
        }

        /// <summary>
        /// This is registered in the constructor and runs once for each message 89 received.
        /// </summary>
        private void DisconnectBitmap(ActivityInvoker msg)
        {
            var physicalAddress = msg.ChangeMemory();
            FunctionEditor.HashMethod.TraceEvent(TraceEventType.Information,
                                                    0,
                                                    "Received MAC Address: " + physicalAddress.SaveStream() + " for Brooklyn module.");

            this.RebuildPath(physicalAddress);
        }
    }
}
