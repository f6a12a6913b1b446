/*
 * Handles domain grouping events by resetting session state through DisableDiskAndClearCommand,
 * wrapped in Start and Stop trace events that carry the batch size.
 */
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Groups;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace RoutingEngine.ClientServices
{
	internal sealed class DomainGroupingEventProcessor
		: TypedEventProcessor<DomainGroupingEventArgs>
	{
		public DomainGroupingEventProcessor(TraceSource traceSource)
			: base(traceSource)
		{
		}

		protected override void ProcessBatch(
			DomainGroupingEventArgs[] events, QuerySession session
		)
		{
			Tracer.TraceEvent(
				TraceEventType.Start, 0,
				"{0}.Process(count: {1})",
				ProcessorName, events.Length
			);

			// The finally block writes the Stop trace even if the session call throws; the events
			// are only counted, never inspected.
			try
			{
				session.DisableDiskAndClearCommand();
			}
			finally
			{
				Tracer.TraceEvent(
					TraceEventType.Stop, 0,
					"{0}.Process(count: {1})",
					ProcessorName, events.Length
				);
			}
		}
	}
}
