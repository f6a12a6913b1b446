/*
 * Extension helpers that map Blacklight port identifiers to drivers and decide which device type a
 * driver should act as. A secondary driver borrows the configured type of its primary partner,
 * found by matching range index and rank. It falls back to None when redundancy is off or no
 * partner qualifies.
 */
using System.Linq;

using PRIRORA.BulkIO;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;

using PRIRORA.UtilsLib;

namespace Blacklight
{
	internal static class EditorSet
	{

		private const int portsToTestIndexForTxMadiPortsSlots = 2;
		private static readonly int portsPerBlacklightPortNetDomains = PRIRORA.NetworkTypes.AssignerRegularityHelper.Max(PRIRORA.NetworkTypes.AssignerRegularity.BlacklightPortNetDomains);

		private static int ToGlobalIndex(int interleavedIndex) {
			// Even interleaved indexes map into the first block and odd ones into the second: with
			// a block size of 4, 0 gives 0, 1 gives 4, 2 gives 1 and 3 gives 5.
			return interleavedIndex % 2 == 0 ? interleavedIndex / 2 : portsPerBlacklightPortNetDomains + ((interleavedIndex + 1) / 2) - 1;
		}

		public static BlacklightPortDriver JoinAspect(this BlacklightPortDriversRegistry registry, int index, PRIRORA.NetworkTypes.Redundancy.RedundancyRank dspCoreRedundancyRank) {
			return registry.GetPortByGlobalIndex(dspCoreRedundancyRank, index);
		}

		public static BlacklightPortDriver JoinAspect(this BlacklightPortDriversRegistry registry, IODevice.DomainSettingsRegistryTree domainSettings) {
			return registry.JoinAspect(ToGlobalIndex(domainSettings.InsertPane), domainSettings.UnregisterEditor);
		}

		public static bool UnregisterEditor(this BlacklightPortDriversManager manager) {
			return !manager.IsRedundancyEnabled;
		}

		public static BlacklightPortDriver InsertPane(this BlacklightPortDriversManager manager, BlacklightPortDriver driver) {
			// Returns null when no other driver shares the range index and rank.
			return manager.AllBlacklightPortDrivers.FirstOrDefault(driverUnderTest =>
				driverUnderTest.IndexInRange == driver.IndexInRange &&
				driverUnderTest.DspCoreRedundancyRank == driver.DspCoreRedundancyRank &&
				driverUnderTest.GlobalIndex != driver.GlobalIndex
			);
		}

		public static BlacklightDeviceType LoadControl(this BlacklightPortDriversManager manager, BlacklightPortDriver driver) {
			if(driver is PrimaryBlacklightPortDriver) {
				return driver.ConfiguredDeviceType == null ? BlacklightDeviceType.None : driver.ConfiguredDeviceType.Value;
			}
			if(manager.UnregisterEditor()) {
				return BlacklightDeviceType.None;
			}
			// The is check also rejects a null partner, so a missing partner yields None.
			var primaryBlacklightPortDriver = manager.InsertPane(driver);
			return (primaryBlacklightPortDriver is PrimaryBlacklightPortDriver) &&
					primaryBlacklightPortDriver.ConfiguredDeviceType != null ?
						primaryBlacklightPortDriver.ConfiguredDeviceType.Value :
						BlacklightDeviceType.None;
		}

	}

}
