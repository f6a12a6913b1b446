using PRIRORA.Severity;

namespace TempestDante.Metering
{
	/// <summary>
	/// For tracing messages in metering
	/// </summary>
	internal static class MeteringTrace  
	{
		/// <summary>
		/// Traces are written under the name "TempestDante.Metering".
		/// </summary>
		public static readonly SeverityTraceSource Source = new SeverityTraceSource("TempestDante.Metering");
	}
}
