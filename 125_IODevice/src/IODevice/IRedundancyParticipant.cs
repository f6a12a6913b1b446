/*
 * Describes a named device that takes part in redundancy: it has a global index and a Redundancy
 * value, takes status updates through UpdateRedundancyStatus, and exposes a RedundancyChanged
 * event.
 */
using System;

namespace PRIRORA.IODevice
{
	public interface IRedundancyParticipant : INamedDevice
	{
		event EventHandler<TreeNodeContextRegistryTree> RedundancyChanged;
		int GlobalIndex { get; }
	    PRIRORA.NetworkTypes.IODevice.Redundancy Redundancy { get; }
		void UpdateRedundancyStatus(PRIRORA.NetworkTypes.Redundancy.RedundancyStatus newRedundancyStatus);
	}
}
