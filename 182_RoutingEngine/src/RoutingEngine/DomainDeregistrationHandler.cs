using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	///     Server-side de-registration hooks into the network manager to respond to domain de-registration events.
	///     This class keeps the content in the <see cref="RouteDatabase" /> in line
	///     with domain registration changes, and deregisters clients with the <see cref="NetManager" />.
	/// </summary>
	[Export(typeof (IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DomainDeregistrationHandler : ServerBootstrapComponent
	{
		private readonly IRoutingContext context;

		[ImportingConstructor]
		private DomainDeregistrationHandler([Import] IRoutingContext context)
		{
			this.context = context;
			// The subscription is made in the constructor and never removed, so this shared part
			// receives events for the lifetime of the domains manager.
			this.context.NetManager.Domains.DomainToBeDeregistered += OnDomainToBeDeregistered;
		}

		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource("DomainDeregistrationHandler", SourceLevels.Information);

		private void DeregisterClient(HostID hostId)
		{
			// Each deregistration reports whether something was removed; the two steps are
			// independent, so a missing streaming node does not stop the client from being
			// deregistered.
			if (context.StreamManager.DeregisterStreamingNode(hostId))
				trace.TraceEvent(TraceEventType.Verbose, 0, "Deregistered streaming node for {0}", hostId);
			if (context.ClientManager.Registry.PublishLine(hostId))
				trace.TraceEvent(TraceEventType.Verbose, 0, "Deregistered routing client for {0}", hostId);
		}

		private void OnDomainToBeDeregistered(object sender, RegistrationEventArgs<Address> e)
		{
			trace.TraceEvent(TraceEventType.Start, 0, "DomainToBeDeregistered '{0}'.", e);
			try
			{
				var address = e.Item;
				// When the domain redirects to another address, routes are kept because they still
				// resolve to the redirect target.
				var redirectedAddress = context.NetManager.Domains.Redirector.GetRedirectedDomain(address).Address;
				if (redirectedAddress != address)
					// No changes necessary
					return;

				// Delete *to* the redirected address (although no occurrences of this should exist anyway)
				context.RoutingServer.ReduceForm(redirectedAddress, "Domains_DomainToBeDeregistered");

				if (address.IsHostID)
					DeregisterClient(address.HostID);
			}
			finally
			{
				// The stop event is written even when the handler throws or returns early, so
				// every start event is paired with a stop.
				trace.TraceEvent(TraceEventType.Stop, 0, "DomainToBeDeregistered '{0}'.", e);
			}
		}
	}
}
