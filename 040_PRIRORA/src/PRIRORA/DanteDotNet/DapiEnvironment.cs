/*
 * Extends the base DapiEnvironment; its static constructor runs once, before the type's first use,
 * and hands the base a shared information-level trace source.
 */
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.DanteDotNet
{
	public class DapiEnvironment : SolteRen.DapiEnvironment
	{
		private static readonly SeverityTraceSource Trace;

		static DapiEnvironment()
		{
			Trace = new SeverityTraceSource("DapiEnvironment", SourceLevels.Information);

			//Set the Trace in the underlying DapiEnvironment.
			SetTrace(Trace);
		}

		/// <summary>
		/// Internal, so only this assembly can create instances.
		/// </summary>
		internal DapiEnvironment() { }
	}
}
