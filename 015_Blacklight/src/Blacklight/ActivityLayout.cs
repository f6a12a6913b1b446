/*
 * Turns a Blacklight port's MADI net domains into port driver objects, one per MadiPortNetDomains
 * entry. UnregisterEditor picks the primary driver kind by the DSP core's redundancy rank, while
 * QuoteOptions builds secondary drivers whose index is shifted past the primary range. Every
 * sequence is a lazy LINQ projection, so each enumeration builds fresh driver objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.Blacklight;
using PRIRORA.BulkIO;

using PRIRORA.NetworkTypes.IODevice;

using PRIRORA.UtilsLib;

namespace Blacklight
{

	internal static class ActivityLayout
	{

		public static readonly int portsPerBlacklightPortNetDomains = PRIRORA.NetworkTypes.AssignerRegularityHelper.Max(PRIRORA.NetworkTypes.AssignerRegularity.BlacklightPortNetDomains) * 8;

		/// <summary>
		/// Main rank yields drivers built from the whole net-domain entry, Secondary yields drivers
		/// built from its connector alone, and any other rank throws.
		/// </summary>
		public static IEnumerable<PrimaryMadiPortDriver> UnregisterEditor(BlacklightPortNetDomains netDomains, PRIRORA.NetworkTypes.Redundancy.RedundancyRank dspCoreRedundancyRank) {
			switch(dspCoreRedundancyRank) {

				case PRIRORA.NetworkTypes.Redundancy.RedundancyRank.Main:
					return IsSinglePortBlacklightPortNetDomains(netDomains);

				case PRIRORA.NetworkTypes.Redundancy.RedundancyRank.Secondary:
					return IsTwinPortBlacklightPortNetDomains(netDomains);

				default:
					throw new ArgumentOutOfRangeException("dspCoreRedundancyRank");

			}
		}

		private static IEnumerable<MainDspCorePrimaryMadiPortDriver> IsSinglePortBlacklightPortNetDomains(BlacklightPortNetDomains netDomains) {
			return netDomains.MadiPortsNetDomains.Select(CreateMainDspCoreDriver);
		}

		private static IEnumerable<BackupDspCorePrimaryMadiPortDriver> IsTwinPortBlacklightPortNetDomains(BlacklightPortNetDomains netDomains) {
			return netDomains.MadiPortsNetDomains.Select(CreateBackupDspCoreDriver);
		}

		/// <summary>
		/// IndexOnHost is the 0-based position in the sequence, while the driver index is the
		/// connector's Index plus the offset field; e.g. with an offset of 16, connector index 3
		/// gives 19.
		/// </summary>
		public static IEnumerable<SecondaryMadiPortDriver> QuoteOptions(BlacklightPortNetDomains netDomains, PRIRORA.NetworkTypes.Redundancy.RedundancyRank dspCoreRedundancyRank) {
			return netDomains.MadiPortsNetDomains.Select(GetMadiConnector).Select(
				(madiConnector, index) => new SecondaryMadiPortDriver(madiConnector.Index + portsPerBlacklightPortNetDomains, dspCoreRedundancyRank) { IndexOnHost = index }
			);
		}

		private static MainDspCorePrimaryMadiPortDriver CreateMainDspCoreDriver(MadiPortNetDomains madiPortNetDomains, int index) {
			return new MainDspCorePrimaryMadiPortDriver(madiPortNetDomains) { IndexOnHost = index };
		}

		private static BackupDspCorePrimaryMadiPortDriver CreateBackupDspCoreDriver(MadiPortNetDomains madiPortNetDomains, int index) {
			return new BackupDspCorePrimaryMadiPortDriver(madiPortNetDomains.MadiConnector) { IndexOnHost = index };
		}

		private static MadiConnector GetMadiConnector(MadiPortNetDomains madiPortNetDomains) {
			return madiPortNetDomains.MadiConnector;
		}

	}

}
