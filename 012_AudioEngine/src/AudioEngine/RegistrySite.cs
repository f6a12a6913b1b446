/*
 * Read-only contract exposing a DisplayName string and a RedundancyRank value.
 */
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioEngine {
	public interface RegistrySite {
		string DisplayName { get; }

		RedundancyRank DspRedundancyRank { get; }
	}
	
}
