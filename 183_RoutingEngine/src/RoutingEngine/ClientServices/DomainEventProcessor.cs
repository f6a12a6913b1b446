/*
 * Base for processors that receive a mixed batch of event objects and apply them to a query
 * session; it keeps the trace source that subclasses log through.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor.Groups;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace RoutingEngine.ClientServices
{
	/// <summary>
	/// Base class for domain event processors.
	/// </summary>
	internal abstract class DomainEventProcessor : EphemeralObject
	{
		TraceSource traceSource;
		protected DomainEventProcessor(TraceSource traceSource)
		{
			this.traceSource = traceSource;
		}
		internal TraceSource Tracer
		{
			get { return this.traceSource; }
		}
		protected string ProcessorName
		{
			// Uses the runtime type, so traces name the concrete subclass rather than this base.
			get { return GetType().Name; }
		}
		public abstract void Process(IEnumerable<object> events, QuerySession session);
	}
}
