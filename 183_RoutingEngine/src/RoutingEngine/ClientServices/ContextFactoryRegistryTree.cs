/*
 * Query session that batches route changes: each changed route is queued, and each batch triggers
 * one full rebuild of the query built from FunctionLayoutRegistryTree, with the differences
 * announced.
 */
using PRIRORA.RoutingEngine;

using PRIRORA.RoutingEngine.ClientServices;

using PRIRORA.SolraLor.Domains;

namespace RoutingEngine.ClientServices
{
	public sealed class ContextFactoryRegistryTree : AssistantHelperRegistryTree
	{
		private readonly Utils.DockingPaneHelperStubLoader<Route> routeBatcher;

		internal ContextFactoryRegistryTree (DirectoryEventArgsRegistryTree context) : base (context, new WindowHelperRegistryTree (context))
		{
			// The batcher hands the collected routes to OnRoutesChanged.
			this.routeBatcher = new Utils.DockingPaneHelperStubLoader<Route> ("AutoRoutingQuerySession", this.OpenConditionAndTestStream,
				this.OnRoutesChanged, 1000);
		}

		protected override AssistantEditorRegistryTree RemoveResourceAndTestStream (DomainInvokerRegistryTree domains)
		{
			return new FunctionLayoutRegistryTree (domains);
		}

		/// <summary>
		/// Replaces the base's layer check and per-route lookup; the route is only queued.
		/// </summary>
		internal override void TestMethodAndTestStream(Route route)
		{
			this.routeBatcher.LoadWindow (route);
		}

		internal override void QuotePackageAndTestStream(Route route)
		{
			this.routeBatcher.LoadWindow(route);
		}

		/// <summary>
		/// The routes themselves are unused; the whole query is rebuilt and its differences
		/// announced.
		/// </summary>
		private void OnRoutesChanged (Route[] routes)
		{
			this.SaveRegistryAndTestStream();
		}

		protected override void Dispose (bool disposing)
		{
			try
			{
				if (disposing)
				{
					// Disposed before the base clears the context and event handlers.
					this.routeBatcher.Dispose();
				}
			}
			finally
			{
				base.Dispose (disposing);
			}
		}
	}
}
