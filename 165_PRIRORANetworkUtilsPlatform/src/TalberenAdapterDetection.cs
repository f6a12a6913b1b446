/*
 * Registers a LAN detector that always returns an empty string and logs a warning, so this class
 * never selects a LAN adapter.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.NetworkUtils.Platform
{
	public class TalberenAdapterDetection : AdapterDetection
	{
		public TalberenAdapterDetection()
		{
			DetectionActions = new Dictionary<NetAdapterId, System.Func<List<string>, string>>
			{
				[NetAdapterId.Lan] = DetectLan,
			};
		}

		private string DetectLan(List<string> obj)
		{
			s_trace.TraceEvent(TraceEventType.Warning, 0, "DetectLan called for TalberenAdapterDetection");
			return string.Empty;
		}
	}
}
