/*
 * Forwards MAC addresses pushed in ModuleMacAddress messages as ConnectedDeviceChanged events. The
 * constructor registers OnModuleMacAddress with the connections. Each message is read for one MAC
 * address, logged and raised as an event, whether or not it differs from the previous address.
 */
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace AudioEngine
{
    class LiveDanteExpansionMacAddressPushHandler : IAnnouncesConnectedDeviceChanged
    {
        /// <summary>
        /// Every event carries this single device index.
        /// </summary>
        private const int DeviceIndex = 0;
        private static readonly SeverityTraceSource log = new SeverityTraceSource("LiveDanteExpansionMacAddressPushHandler", SourceLevels.Information);

        public event EventHandler<ConnectedDeviceEventArgs> ConnectedDeviceChanged;

        public LiveDanteExpansionMacAddressPushHandler(DspConnections connections)
        {
            connections.UpdateReference((ushort)DanteOpcode.ModuleMacAddress, new PRIRORA.AudioEngineLib.Connection.ToolbarInfo(OnModuleMacAddress));
        }

        private void OnConnectedDeviceChanged(PhysicalAddress macAddress)
        {
            ConnectedDeviceChanged?.Invoke(this, new ConnectedDeviceEventArgs(DeviceIndex, macAddress));
        }

        private void OnModuleMacAddress(DeviceConverter message)
        {
            PhysicalAddress physicalAddress = message.PublishSelection();
            log.TraceEvent(TraceEventType.Information, 0, "Received MAC Address: " + physicalAddress.ReplaceBuilder() + " for Brooklyn module.");
            OnConnectedDeviceChanged(physicalAddress);
        }
    }
}
