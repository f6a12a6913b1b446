/*
 * When a Dante device is integrated, this associates the imported audio signal streamer with the
 * device's host ID in the streamer registry, after the base handler has run. Unlike the
 * terminal-based builder, it keys the association on the host rather than on a terminal.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	[Export(typeof(DeviceComponentBuilder))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class SignalRegistrator : DeviceComponentBuilder
	{
		private readonly SignalTypeStreamerRegistry _registry;
		private readonly DanteAudioSignalStreamer _streamer;

		[ImportingConstructor]
		private SignalRegistrator(
			[Import] SignalTypeStreamerRegistry registry,
			[Import] DanteAudioSignalStreamer streamer)
		{
			_registry = registry;
			_streamer = streamer;
		}

		protected override void HandleDeviceIntegrated(
			DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceIntegrated(danteDeviceDriver);
			RegisterSignalStreamer(danteDeviceDriver);
		}

		private void RegisterSignalStreamer(DanteDeviceDriver deviceDriver)
		{
			// The key is the host ID taken from the address of the driver's network host.
			HostID hostId = deviceDriver.NetHost.Address.HostID;
			_registry.AssociateStreamerWithHost(hostId, _streamer);
		}
	}
}
