/*
 * When a Dante device is integrated, this builder first runs the base builder's handling. It then
 * registers the injected Dante audio signal streamer in the signal-type streamer registry against
 * the device's network host ID. Both collaborators come in through MEF constructor import. The
 * class is exported as a shared DeviceComponentBuilder.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	/// <summary>
	/// This extends the base-class DeviceComponentBuilder to supplement the base functionality by
	/// associating the Dante audio signal streamer with the underlying host.
	/// </summary>
	[Export(typeof(DeviceComponentBuilder))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class DanteHostStreamerBuilder : DeviceComponentBuilder
	{
		[ImportingConstructor]
#pragma warning disable IDE1006
		DanteHostStreamerBuilder([Import] SignalTypeStreamerRegistry streamerRegistry,
																[Import] DanteAudioSignalStreamer audioSignalStreamer)
#pragma warning restore IDE1006
		{
			this.streamerRegistry = streamerRegistry;
			this.audioSignalStreamer = audioSignalStreamer;
		}


		#region Implementation

        protected override void HandleDeviceIntegrated(PRIRORA.TempestDante.IODevice.DanteDeviceDriver danteDeviceDriver)
		{
			// The base handling runs first, so the streamer is associated only after the base
			// builder's integration steps have completed.
			base.HandleDeviceIntegrated(danteDeviceDriver);

            AssociateStreamerWithHost(danteDeviceDriver);
        }

        private void AssociateStreamerWithHost(DanteDeviceDriver danteDeviceDriver)
		{
			// The same streamer instance, fixed at construction, is associated with the host ID of
			// every integrated device.
			var hostId = danteDeviceDriver.NetHost.Address.HostID;
			streamerRegistry.AssociateStreamerWithHost(hostId, audioSignalStreamer);
		}

		#endregion


		#region Instance Data

		private readonly SignalTypeStreamerRegistry streamerRegistry;
		private readonly DanteAudioSignalStreamer audioSignalStreamer;

		#endregion
	}
}
