/*
 * Shared MEF part that handles a domain about to be deregistered. It resolves the address through
 * the domain redirector and goes on only when the address resolves to itself. It then calls
 * engine.QuoteOptions.ExtractBuilder on the address. For a host address it also asks two
 * registries to drop the host, tracing each removal that reports success. Start and Stop trace
 * events bracket the handler.
 */
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Exports a MEF instance of the <see cref="MemoryInvokerRegistryTree"/> class.
	/// </summary>
	[Export(typeof(Utils.SymbolContextStubLoader))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class MemoryInvokerRegistryTree : Utils.SymbolContextStubLoader
	{
		[ImportingConstructor]
		private MemoryInvokerRegistryTree([Import] TeltanexFactoryRegistryTree engine)
		{
			this.engine = engine;
			this.engine.NavigateSolution.Domains.DomainToBeDeregistered += OnDomainToBeDeregistered;
		}

		private static readonly SeverityTraceSource trace = PRIRORA.RoutingEngine.Router.urlList;

		/// <summary>
		/// The two removals are independent: the second runs whether or not the first found the
		/// host, and each is traced only when it returns true.
		/// </summary>
		private void DeregisterHost(HostID hostId)
		{
			if(engine.SplitStore.LoadControl(hostId))
			{
				trace.TraceEvent(TraceEventType.Verbose,
					0, "Deregistered streaming node for {0}", hostId);
			}
			if(engine.DisconnectDialog.SplitStore.DetachBookmark(hostId))
			{
				trace.TraceEvent(TraceEventType.Verbose,
					0, "Deregistered routing client for {0}", hostId);
			}
		}

		private void OnDomainToBeDeregistered(object sender, RegistrationEventArgs<Address> e)
		{
			trace.TraceEvent(TraceEventType.Start, 0, "DomainToBeDeregistered '{0}'.", e);
			try
			{
				var item = e.Item;
				var domainToBeDeregisteredAddress = engine.NavigateSolution.Domains.Redirector.GetRedirectedDomain(item).Address;
				// An address that redirects to a different domain is left untouched. Only an
				// address whose resolved domain address equals itself is processed.
				if(domainToBeDeregisteredAddress != item)
				{
					return;
				}
				// This runs for every processed address; host-specific cleanup follows only for
				// host IDs.
				engine.QuoteOptions.ExtractBuilder(domainToBeDeregisteredAddress);
				if(item.IsHostID)
				{
					DeregisterHost(item.HostID);
				}
			}
			finally
			{
				// This is in a finally block, so Stop is traced on the early return and when an
				// exception escapes.
				trace.TraceEvent(TraceEventType.Stop, 0, "DomainToBeDeregistered '{0}'.", e);
			}
		}
		private readonly TeltanexFactoryRegistryTree engine;
	}
}
