using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Groups;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace RoutingEngine.ClientServices
{
	/// <summary>
	/// Base class for typed event processors. Manages conversion of untyped arguments into
	/// the type specified.
	/// </summary>
	/// <typeparam name="TRequested">The type of argument type handled by the processor.</typeparam>
	internal abstract class TypedEventProcessor<TRequested>
			: DomainEventProcessor
	{
		protected TypedEventProcessor(System.Diagnostics.TraceSource traceSource)
			: base(traceSource)
		{
		}

		protected abstract void ProcessBatch(
			TRequested[] events, QuerySession session
		);

		public override void Process(
			IEnumerable<object> events, QuerySession session
		)
		{
			// OfType drops nulls and events of other types, so a processor sees only its own
			// events.
			var typedEvents = events.OfType<TRequested>().ToArray();
			// An empty batch after filtering never reaches ProcessBatch, so no Start and Stop
			// traces are written for it.
			if (typedEvents.Length > 0)
			{
				ProcessBatch(typedEvents, session);
			}
		}
	}
}
