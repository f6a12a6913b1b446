using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	/// <summary>
	///     Registeres all Dante Devices on the network, in a distinct order to other routable objects
	///     (specifically Channels.)
	/// </summary>
	[Export(typeof (DeviceComponentBuilder))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DanteDeviceTerminalRegistrar : DeviceComponentBuilder
	{
		/// <summary>
		/// Protocol the terminal is registered under in the dynamic ports registry.
		/// </summary>
		private readonly DanteCommunicationsProtocol _danteCommunicationsProtocol;
		private readonly DanteStreamer _danteStreamer;
		private readonly SignalTypeStreamerRegistry _streamerRegistry;

		[ImportingConstructor]
		private DanteDeviceTerminalRegistrar(DanteCommunicationsProtocol danteCommunicationsProtocol,
			DanteStreamer danteStreamer, SignalTypeStreamerRegistry streamerRegistry)
		{
			_danteCommunicationsProtocol = danteCommunicationsProtocol;
			_danteStreamer = danteStreamer;
			_streamerRegistry = streamerRegistry;
		}

		/// <summary>
		///     Called once per <see cref="DanteDeviceDriver" /> when it has been integrated.
		/// </summary>
		/// <param name="danteDeviceDriver">Device that was added.</param>
		protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
		{
			// The base handler runs before the terminal is built.
			base.HandleDeviceIntegrated(danteDeviceDriver);
			RegisterTerminal(danteDeviceDriver);
		}

		/// <summary>
		///     Sets up the dynamic terminal for the <see cref="DanteDeviceDriver" />
		/// </summary>
		/// <param name="device">Device to build the terminal for.</param>
		private void RegisterTerminal(DanteDeviceDriver device)
		{
			// Callers must pass a non-null device; the assertion guards that precondition.
			PriroraAssert.Assert(device != null);

			// Create a Terminal:
			Terminal terminal = DanteConnectionFactory.BuildDanteTerminal(device);

			// The terminal is registered with the dynamic ports registry before any streamer is
			// associated with it, so the registry already knows the terminal when each association
			// is made.
			CoreComponentsImporter.ConnectionsManager.DynamicPortsRegistry.Register(terminal, _danteCommunicationsProtocol);
			foreach (IStreamsSignalTypes streamer in _danteStreamer.DeviceStreamers)
			{
				// Every device streamer is associated with each terminal, so a terminal gets one
				// association per imported streamer and none if there are none.
				_streamerRegistry.AssociateStreamerWithTerminal(terminal, streamer);
			}
		}
	}
}
