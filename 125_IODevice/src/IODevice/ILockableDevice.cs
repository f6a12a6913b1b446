/*
 * Adds a port lock status to a named device, along with an event for changes to that status.
 */
using PRIRORA.NetworkTypes.IODevice;
using System;

namespace PRIRORA.IODevice
{
	public interface ILockableDevice : INamedDevice
	{
		event EventHandler<ConnectionCollectionRegistryTree> LockStatusChanged;
		PortLock LockStatus { get; }
	}
}
