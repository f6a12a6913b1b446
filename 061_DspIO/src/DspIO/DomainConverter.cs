/*
 * Holds the shared DspIO trace source used for logging.
 */
using PRIRORA.Severity;

namespace DspIO
{
	public static class DomainConverter
	{
		public static readonly SeverityTraceSource nextPropStore = new SeverityTraceSource("DspIO", true);
	}
}
