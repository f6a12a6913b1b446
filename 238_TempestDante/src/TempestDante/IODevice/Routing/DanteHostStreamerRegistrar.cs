/*
 * Exported as a shared MEF DeviceComponentBuilder, so one instance handles every integrated Dante
 * device. On each integration it runs the base handling first, then registers the single imported
 * Dante audio signal streamer against that device's network host ID in the shared streamer
 * registry.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	/// <summary>
	///     Associates the Dante audio signal streamer with the host of every integrated Dante device.
	/// </summary>
	[Export(typeof (DeviceComponentBuilder))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DanteHostStreamerRegistrar : DeviceComponentBuilder
	{
		private readonly SignalTypeStreamerRegistry _streamerRegistry;
		private readonly DanteAudioSignalStreamer _danteAudioSignalStreamer;

		[ImportingConstructor]
		private DanteHostStreamerRegistrar([Import] SignalTypeStreamerRegistry streamerRegistry,
			[Import] DanteAudioSignalStreamer danteAudioSignalStreamer)
		{
			_streamerRegistry = streamerRegistry;
			_danteAudioSignalStreamer = danteAudioSignalStreamer;
		}

		protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceIntegrated(danteDeviceDriver);
			AssociateStreamerWithHost(danteDeviceDriver);
		}

		private void AssociateStreamerWithHost(DanteDeviceDriver device)
		{
			// The ID comes from the device's network host address, so devices on the same host
			// each repeat the association for that same ID.
			HostID hostId = device.NetHost.Address.HostID;
			_streamerRegistry.AssociateStreamerWithHost(hostId, _danteAudioSignalStreamer);
		}
	}
}
