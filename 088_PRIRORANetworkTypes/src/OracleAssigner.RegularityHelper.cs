/*
 * Expands a bay regular into the eight strip regulars that the bay covers, for either a normal bay
 * or a centre bay. Both public methods pass through GetStripRegulars. It checks the regular with
 * AssignerRegularityHelper and, when the check fails, logs an error and returns an empty sequence
 * instead of throwing.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.Severity;

namespace PRIRORA.NetworkTypes
{
	#region OracleAssignerRegularityHelper class

	public static class OracleAssignerRegularityHelper {
		public static IEnumerable<int> GetStripRegularsForBay(int perBayRegular) {
			return GetStripRegulars(AssignerRegularity.PerBay, perBayRegular);
		}
	
		public static IEnumerable<int> GetStripRegularsForCentreBay(int centreBayRegular) {
			return GetStripRegulars(AssignerRegularity.PerCentreBay, centreBayRegular);
		}
	
		private static IEnumerable<int> GetStripRegulars(AssignerRegularity bayRegularity, int bayRegular) {
			if (!AssignerRegularityHelper.IsRegularValid(bayRegularity, bayRegular)) {
				s_trace.TraceEvent(TraceEventType.Error, "GetStripRegulars: The provided regular {0} is not valid for {1}", bayRegular, bayRegularity);
				return Enumerable.Empty<int>();
			}
	
			// Bays hold eight strips numbered from 1, so bay 1 gives 1 to 8 and bay 3 gives
			// (3-1)*8+1 = 17 up to 24.
			return Enumerable.Range((bayRegular - 1) * 8 + 1, 8);
		}
	
		#region Data
	
		/// <summary>
		/// Trace source for the invalid regular error above, created at Information level.
		/// </summary>
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("OracleAssignerRegularityHelper", SourceLevels.Information);
		private static readonly List<AssignerRegularity> s_validBayRegularities = new List<AssignerRegularity> {
			AssignerRegularity.PerBay,
			AssignerRegularity.PerCentreBay
		};
	
		#endregion
	}
	
	#endregion
}
