/*
 * Shared MEF part that forwards domain network status changes to the imported
 * FileQueueRegistryTree. For a host address it first calls UnregisterEditor with the host ID.
 * Every address, host or not, is then passed to InsertPane. The engine is used only to subscribe
 * in the constructor and is not kept. Start and Stop traces bracket each event, the Stop trace in
 * a finally block.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Exports a MEF instance of the <see cref="StoreTableRegistryTree"/> class.
	/// </summary>
	[Export(typeof(Utils.SymbolContextStubLoader))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class StoreTableRegistryTree : Utils.SymbolContextStubLoader
	{
		[ImportingConstructor]
		private StoreTableRegistryTree([Import] TeltanexFactoryRegistryTree engine, [Import] FileQueueRegistryTree registry)
		{
			this.registry = registry;
			// The engine reference is not stored; only the event subscription keeps this part
			// reachable from it.
			engine.NavigateSolution.Domains.DomainNetworkStatusChanged += OnDomainNetworkStatusChanged;
		}

		private static readonly SeverityTraceSource trace = DriveLayoutRegistryTree.urlList;

		private void OnDomainNetworkStatusChanged(object sender,
			NetworkStatusEventArgs<Address> e)
		{
			trace.TraceEvent(TraceEventType.Start, 0, "Domains_DomainNetworkStatusChanged '{0}'.", e);
			try
			{
				var address = e.Id;
				// For host addresses UnregisterEditor runs before InsertPane; other addresses
				// reach InsertPane only.
				if(address.IsHostID)
				{
					registry.UnregisterEditor(address.HostID);
				}
				registry.InsertPane(address);
			}
			finally
			{
				trace.TraceEvent(TraceEventType.Stop, 0, "Domains_DomainNetworkStatusChanged '{0}'.", e);
			}
		}
		private readonly FileQueueRegistryTree registry;
	}
}
