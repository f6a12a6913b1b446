/*
 * Registers HandleMacAddressMessage under id 89 on the DSP connections at construction, then logs
 * the MAC address from each such message and raises ConnectedDeviceChanged with it.
 */
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace AudioEngine
{
	internal class PartitionType : IAnnouncesConnectedDeviceChanged
	{
		/// <summary>
		/// Every event reports device index 0.
		/// </summary>
		private const int DeviceIndex = 0;

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("LiveDanteExpansionMacAddressPushHandler", SourceLevels.Information);

		public event EventHandler<ConnectedDeviceEventArgs> ConnectedDeviceChanged;

		public PartitionType(DspConnections connections)
		{
			connections.EnableDeployment(89, HandleMacAddressMessage);
		}

		private void OnConnectedDeviceChanged(PhysicalAddress macAddress)
		{
			// With no subscribers the null-conditional call does nothing, so messages are only
			// logged.
			ConnectedDeviceChanged?.Invoke(this, new ConnectedDeviceEventArgs(DeviceIndex, macAddress));
		}

		private void HandleMacAddressMessage(PageCollection message)
		{
			PhysicalAddress physicalAddress = message.EnableQueue();
			trace.TraceEvent(TraceEventType.Information, 0, "Received MAC Address: " + physicalAddress.ExtractControl() + " for Brooklyn module.");
			OnConnectedDeviceChanged(physicalAddress);
		}
	}
}
