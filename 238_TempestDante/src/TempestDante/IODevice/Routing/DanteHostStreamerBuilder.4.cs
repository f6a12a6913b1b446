/*
 * When a Dante device is integrated, this builder registers a DanteAudioSignalStreamer against
 * that device's network host ID in the SignalTypeStreamerRegistry. Both collaborators are injected
 * once through the importing constructor. The builder is a shared part holding one streamer field,
 * so every integrated device is associated with that same streamer instance.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(DeviceComponentBuilder))]
	internal sealed class DanteHostStreamerBuilder : DeviceComponentBuilder
	{
		private readonly SignalTypeStreamerRegistry signalTypeStreamerRegistry;
		private readonly DanteAudioSignalStreamer danteAudioSignalStreamer;

		[ImportingConstructor]
		private DanteHostStreamerBuilder(
			[Import] SignalTypeStreamerRegistry signalTypeStreamerRegistry,
			[Import] DanteAudioSignalStreamer danteAudioSignalStreamer)
		{
			this.signalTypeStreamerRegistry = signalTypeStreamerRegistry;
			this.danteAudioSignalStreamer = danteAudioSignalStreamer;
		}
		
		protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceIntegrated(danteDeviceDriver);
			AssociateStreamerWithHost(danteDeviceDriver);
		}

		private void AssociateStreamerWithHost(DanteDeviceDriver danteDeviceDriver)
		{
			// The host ID is read through NetHost.Address, so the driver must already have its
			// network host set when integration is handled.
			HostID hostId = danteDeviceDriver.NetHost.Address.HostID;
			signalTypeStreamerRegistry.AssociateStreamerWithHost(hostId, danteAudioSignalStreamer);
		}
	}
}
