/*
 * Times a using block: construction traces "<name> started" and records a Stopwatch timestamp, and
 * Dispose traces the elapsed ticks converted to milliseconds with two decimals, using the shared
 * "StopwatchDiagnostics" source when none is given.
 */
using System;
using System.Diagnostics;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
	public sealed class ScopeTimer : IDisposable
	{
		private static readonly SeverityTraceSource defaultTrace = new SeverityTraceSource("StopwatchDiagnostics");

		public ScopeTimer( String name , SeverityTraceSource traceSource = null )
		{
			this.traceSource                     = traceSource ?? defaultTrace;
			this.name = name;
			this.traceSource.TraceEvent(TraceEventType.Information , 0 , "{0} started" , this.name);
			// The timestamp is taken after the start message is traced, so that tracing is not
			// counted.
			startTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
		}

		private readonly SeverityTraceSource traceSource;

		private readonly Int64  startTimestamp;
		private readonly String name;

		public void Dispose()
		{
			Single elapsed = (Stopwatch.GetTimestamp() - startTimestamp).TicksToMilliseconds();
			traceSource.TraceEvent(TraceEventType.Information , 0 , "{0} took {1:N2}ms" , name , elapsed);
		}
	}
}
