/*
 * Shared builder that, as each Dante device is integrated, associates the one imported
 * DanteAudioSignalStreamer with the device's network host. The host is identified by the HostID of
 * the driver's NetHost address. It works alongside DantePortBuilder, which ties streamers to the
 * device's terminal rather than to its host.
 */
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.DanteRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	[Export(typeof(DeviceComponentBuilder))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DanteAudioStreamerHostBuilder : DeviceComponentBuilder
	{
		private readonly SignalTypeStreamerRegistry _streamerRegistry;
		private readonly DanteAudioSignalStreamer _audioStreamer;

		[ImportingConstructor]
		private DanteAudioStreamerHostBuilder(
			[Import] SignalTypeStreamerRegistry streamerRegistry,
			[Import] DanteAudioSignalStreamer audioStreamer)
		{
			_streamerRegistry = streamerRegistry;
			_audioStreamer = audioStreamer;
		}

		protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceIntegrated(danteDeviceDriver);
			AssociateAudioStreamerWithHost(danteDeviceDriver);
		}

		private void AssociateAudioStreamerWithHost(DanteDeviceDriver driver)
		{
			// Every device gets the same streamer instance; only the host ID differs.
			var hostId = driver.NetHost.Address.HostID;

			_streamerRegistry.AssociateStreamerWithHost(hostId, _audioStreamer);
		}
	}
}
