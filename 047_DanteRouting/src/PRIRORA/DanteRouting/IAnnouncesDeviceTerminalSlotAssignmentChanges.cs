/*
 * Contract for a source of events that report changed terminal-slot assignments for a device
 * address.
 */
using PRIRORA.SolraLor;

namespace PRIRORA.DanteRouting
{
	public interface IAnnouncesDeviceTerminalSlotAssignmentChanges
	{
		event System.EventHandler<RegistrationEventArgs<SolraLor.Address>> DeviceTerminalSlotAssignmentsChanged;
	}
}
