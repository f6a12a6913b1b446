/*
 * An init step that carries one fixed percentage: running it writes its name to the init trace and
 * passes the percentage to the start-sequencer client, and Print writes the same name as one line.
 */
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.SystemStartSequencerClientLib;

using System.Text;

namespace PRIRORA.TempestAppInit
{
	public class InitProgressReporter : IPerformsInit
	{
		private readonly SeverityTraceSource initTrace;
		private readonly int progressPercent;
		private readonly string name;

		public InitProgressReporter(SeverityTraceSource initTrace, int progressPercent)
		{
			this.initTrace = initTrace;
			this.progressPercent = progressPercent;
			// Reads ProgressPercent, so it must run after the field is set above; with 15 the name
			// is "InitProgressReporter (15%)".
			this.name = $"{nameof(InitProgressReporter)} ({ProgressPercent}%)";
		}

		private SeverityTraceSource InitTrace { get { return this.initTrace; } }

		private int ProgressPercent { get { return this.progressPercent; } }

		public string Name { get { return this.name; } }

		/// <summary>
		/// The parameters are ignored.
		/// </summary>
		public void PerformInit(InitParameters parameters)
		{
			InitTrace.TraceInformation(Name);
			SystemStartSequencerClient.SendStartProgressIfStartedBySss(ProgressPercent);
		}

		public void Print(StringBuilder stringBuilder, string prefix = "")
		{
			stringBuilder.Append(prefix).AppendLine(Name);
		}
	}
}
