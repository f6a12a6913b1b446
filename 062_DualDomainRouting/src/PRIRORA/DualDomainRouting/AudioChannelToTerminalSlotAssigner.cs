/*
 * Listens for routables being registered against a Dante device and forwards that device's audio
 * sources and destinations to the slot assignment registry. The handler is attached once, in the
 * constructor, and is never detached here, so the register keeps a reference to this object. For
 * each event whose device passes the detected-devices check, the handler builds a Dante terminal
 * from the device's host ID and registers sources and then destinations at that terminal.
 */
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing;

namespace PRIRORA.DualDomainRouting
{
	/// <summary>
	///     Forwards audio channels to terminal slot assignments to a <see cref="DanteAudioSlotAssignmentRegistry" />, for onward registration with a
	///     <see cref="DanteThroughBridge" />.
	/// </summary>
	public class AudioChannelToTerminalSlotAssigner
	{
		private readonly IChecksDetectedDevices _detectedDevicesChecker;
		private readonly DanteAudioSlotAssignmentRegistry _audioSlotAssignmentRegistry;

		#region Constructors

		public AudioChannelToTerminalSlotAssigner (
			IChecksDetectedDevices detectedDevicesChecker,
			IRegistersRoutablesAgainstChannelDrivers routablesToChannelDriversRegister,
			DanteAudioSlotAssignmentRegistry audioSlotAssignmentRegistry)
		{
			_detectedDevicesChecker = detectedDevicesChecker;
			_audioSlotAssignmentRegistry = audioSlotAssignmentRegistry;
			// Because the subscription happens during construction, assignments follow only from
			// events raised after this object exists.
			routablesToChannelDriversRegister.RegisteredRoutablesAgainstDevice += HandleRegisteredRoutablesAgainstDevice;
		}

		#endregion

		#region Private Methods

		private void HandleRegisteredRoutablesAgainstDevice (object sender, DeviceAudioSourcesAndDestsEventArgs e)
		{
			DanteDeviceDriver danteDevice = e.DanteDevice;

			// A device that fails the check is ignored completely, and neither its sources nor its
			// destinations are registered.
			if (!_detectedDevicesChecker.CheckDevice (danteDevice))
				return;

			HostID hostId = danteDevice.NetHost.Address.HostID;
			// Sources and destinations share this one terminal, which is derived only from the
			// device's network host ID.
			Terminal terminal = hostId.BuildDanteTerminal();
			RegisterSources (terminal, e.Sources);
			RegisterDests (terminal, e.Dests);
		}

		/// <summary>
		/// Sources and destinations each go to their own side of the registry, and both pass 0 as
		/// the final argument.
		/// </summary>
		private void RegisterSources (Terminal terminal, System.Collections.Generic.IEnumerable<IDanteAudioSource> sources) =>
			_audioSlotAssignmentRegistry.Sources.RegisterIncrementalAssignmentsAtTerminal (terminal, sources, 0);

		private void RegisterDests (Terminal terminal, System.Collections.Generic.IEnumerable<IDanteAudioDest> dests) =>
			_audioSlotAssignmentRegistry.Dests.RegisterIncrementalAssignmentsAtTerminal (terminal, dests, 0);

		#endregion
	}
}
