/*
 * Handles layer events the same way as the grouping processor: the batch is used only for its
 * length in tracing, and the session is reset through DisableDiskAndClearCommand.
 */
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace RoutingEngine.ClientServices
{
	internal sealed class LayersEventProcessor
		: TypedEventProcessor<LayersEventArgs<Address>>
	{
		public LayersEventProcessor(TraceSource traceSource)
			: base(traceSource)
		{
		}

		protected override void ProcessBatch(
			LayersEventArgs<Address>[] events, QuerySession session
		)
		{
			Tracer.TraceEvent(
				TraceEventType.Start, 0,
				"{0}.Process(count: {1})",
				ProcessorName, events.Length
			);

			// The finally block pairs the Stop trace with the Start trace even if the session call
			// throws.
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
