/*
 * Provides the local host identifier and an object holding sample rate status.
 */
using PRIRORA.SolraLor;

namespace PRIRORA.IODevice
{
	public interface ILocalHostInfo
	{
		HostID LocalHostId { get; }
		PathTreeRegistryTree SampleRateStatus { get; }
	}
}
