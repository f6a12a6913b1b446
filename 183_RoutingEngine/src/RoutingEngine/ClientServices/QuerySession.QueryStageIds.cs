/*
 * Defines a layered set of abstract handlers that each receive a batch of mixed update objects
 * together with the QuerySession. The base class holds a TraceSource, exposed through
 * previousUserData, and a string holding the runtime type name. ReferenceTableActivityService
 * keeps only the batch entries of its own TItem type and hands them to DetachVectorAndClonePane.
 * AspectHelperActivityService and PageScopeActivityService pass a null TraceSource and have empty
 * handling bodies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
	internal abstract class DialogTreeActivityService : DisposableObject  
	{
		private readonly TraceSource traceSource;

		protected DialogTreeActivityService (TraceSource traceSource)
		{
			this.traceSource = traceSource;
		}

		internal TraceSource previousUserData => traceSource;

		/// <summary>
		/// GetType() gives the runtime subclass, so each concrete handler yields its own class
		/// name.
		/// </summary>
		protected string ReduceDomainAndClonePane => GetType().Name;

        public abstract void ClearControlAndClonePane (IEnumerable<object> updates
			, QuerySession session);
	}

	internal abstract class AspectHelperActivityService : DialogTreeActivityService
	{
		protected AspectHelperActivityService () : base (traceSource: null)
		{
		}

		public override void ClearControlAndClonePane(IEnumerable<object> updates
            , QuerySession session)
		{
		}
	}

	internal abstract class ReferenceTableActivityService<TItem> : DialogTreeActivityService
	{
		protected ReferenceTableActivityService(TraceSource traceSource)
			: base(traceSource)
		{
		}

		public override void ClearControlAndClonePane(IEnumerable<Object> updates
            , QuerySession session)
		{
			// OfType drops nulls and objects of other types, so a handler sees only its own items
			// in a mixed batch; when none match, the abstract call is skipped.
			var items = updates.OfType<TItem>().ToArray();
			if (items.Length != 0)
                DetachVectorAndClonePane (items, session: session);
		}

		protected abstract void DetachVectorAndClonePane (TItem[] items, QuerySession session);
	}

	internal abstract class PageScopeActivityService<TItem> : ReferenceTableActivityService<TItem>
	{
		protected PageScopeActivityService()
			: base(null)
		{
		}

		protected override void DetachVectorAndClonePane(TItem[] items, QuerySession session)
		{
		}
	}
}
