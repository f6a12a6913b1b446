/*
 * Turns DSP messages into ConnectedDeviceChanged events. The constructor hands
 * OnMacAddressReceived to the connections under code 89, and each message yields one MAC address.
 * That address is traced and then published with module index 0.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.Threads;
using PhysicalAddress = System.Net.NetworkInformation.PhysicalAddress;

namespace AudioEngine
{
    internal class PluginOptions : PRIRORA.NetworkTypes.IODevice.IAnnouncesConnectedDeviceChanged
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(
            "LiveDanteExpansionMacAddressPushHandler", SourceLevels.Information);

        /// <summary>
        /// Fixed at zero, so every ConnectedDeviceChanged event names module 0 whatever the message
        /// holds.
        /// </summary>
        private const int ModuleIndex = 0;

        public PluginOptions(DspConnections connections)
        {
            connections.ShowBitmap(89, OnMacAddressReceived);
        }


        public event EventHandler<PRIRORA.NetworkTypes.IODevice.ConnectedDeviceEventArgs> ConnectedDeviceChanged;

        private void RaiseConnectedDeviceChanged(PhysicalAddress macAddress)
        {
            ConnectedDeviceChanged?.Invoke(this, new PRIRORA.NetworkTypes.IODevice.ConnectedDeviceEventArgs(
                ModuleIndex, macAddress
                    ));
        }

        private void OnMacAddressReceived(ConnectionConverter message)
        {
            PhysicalAddress macAddress = message.CheckComponent();
            s_trace.TraceEvent(TraceEventType.Information, 0, "Received MAC Address: "
                                                       + macAddress.AddCommand() + " for Brooklyn module.");

            // Raised for each message, even when the address equals the one received before.
            RaiseConnectedDeviceChanged(macAddress);
        }
    }
}
