#region Std Usings

using System.ComponentModel.Composition;

#endregion

#region Proj Usings

using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;

#endregion

namespace PRIRORA.TempestDante.IODevice.Routing
{
	/// <summary>
	/// A class that configures Dante stream mechanisms for the local Dante device.
	/// </summary>
	[Export(typeof (DeviceComponentBuilder))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DanteHostStreamerBuilder : DeviceComponentBuilder
	{
		#region Accessors

		private readonly SignalTypeStreamerRegistry streamerRegistry;
		private readonly DanteAudioSignalStreamer audioStreamer;

		#endregion

		#region CTOR

		[ImportingConstructor]
		private DanteHostStreamerBuilder
		(
			[Import] SignalTypeStreamerRegistry registry,
			[Import] DanteAudioSignalStreamer streamer
		)
		{
			streamerRegistry = registry;
			audioStreamer = streamer;
		}

		#endregion

		#region Overrides of DeviceComponentBuilder

		/// <summary>
		/// Integrate this device into a monitoring routing network.
		/// </summary>
		/// <param name="danteDeviceDriver"></param>
		protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
		{
			base.HandleDeviceIntegrated(danteDeviceDriver);
			// Runs after base handling, like the port builder.
			RegisterHostStreamer(danteDeviceDriver);
		}

		/// <summary>
		/// Register streaming mechanism for this host.
		/// </summary>
		/// <param name="danteDeviceDriver">The device supervising the host</param>
		private void RegisterHostStreamer(DanteDeviceDriver danteDeviceDriver)
		{
			// Streamers are keyed by host ID here rather than by terminal, so every terminal on
			// this host shares the one audio streamer.
			HostID id = danteDeviceDriver.NetHost.Address.HostID;
			streamerRegistry.AssociateStreamerWithHost(id, audioStreamer);
		}
		#endregion
	}
}
