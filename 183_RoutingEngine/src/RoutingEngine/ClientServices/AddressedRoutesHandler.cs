/*
 * Wraps a fixed, non-empty set of addresses that all share one I/O style, and uses it to create or
 * remove routes through the routing server held by a routing context. The constructor copies the
 * addresses and rejects empty or mixed-style input. MakeRoutes then uses the stored style to
 * decide whether those addresses are the sources or the destinations of the new routes.
 * UnmakeAllRoutes lazily resolves each address through the domain redirector and asks the server
 * to remove this client's routes within the redirected domain, yielding one result array per
 * address. Dispose clears the context reference, so both methods must be called before disposal.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Composition;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolraLor = PRIRORA.SolraLor;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace RoutingEngine.ClientServices
{
	internal class AddressedRoutesHandler : EphemeralObject
	{
		private readonly TraceSource trace;

		private IRoutingContext routingContext;

		private readonly Address[] routedAddresses;

		private readonly NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle;

		/// <summary>
		/// Used by MakeRoutes whenever the caller passes a null behaviour.
		/// </summary>
		private static readonly RoutingBehaviour DefaultBehaviour = new RoutingBehaviour(FailurePolicy.Ignore, false, false);

		private RoutingServer RoutingServer
		{
			get
			{
				return routingContext.RoutingServer;
			}
		}

		private SolraLor.NetManager NetManager
		{
			get
			{
				return routingContext.NetManager;
			}
		}

		public AddressedRoutesHandler(IEnumerable<Address> addresses, IRoutingContext context, TraceSource traceSource)
		{
			trace = traceSource;
			routingContext = context;
			// Copied to an array so the caller's sequence is enumerated once and later changes to
			// it do not affect this handler.
			routedAddresses = addresses.ToArray();
			if (routedAddresses.Length == 0)
			{
				throw new ArgumentException("At least one Address is required", "addresses");
			}
			// Exactly one distinct style means every address agrees; for example, two Source
			// addresses and one Destination address give two values and throw.
			NetworkTypes.RoutingAssignerArgs.IoStyle[] array = (from xt in routedAddresses
			select xt.IOStyle).Distinct().ToArray();
			if (array.Length != 1)
			{
				throw new ArgumentException("Provided addresses are of mixed I/O style", "addresses");
			}
			ioStyle = array.First();
		}

		/// <summary>
		/// Resolves the redirected domain, returns its decorated name through the out parameter,
		/// and returns the routing address that Router.Instance derives from the redirected
		/// domain's address rather than from the input.
		/// </summary>
		private Address MapAddressForRouting(Address address, out string decoratedDomain)
		{
			Domain domain = NetManager.Domains.Redirector.GetRedirectedDomain(address);
			decoratedDomain = domain.ToDecoratedString(NetManager, SolraLor.DecoratedStringFlags.Default);
			trace.TraceEvent(TraceEventType.Verbose, 0, "UnmakeRoutes: mapped \"{0}\" to \"{1}\"", new object[]
			{
				address,
				decoratedDomain
			});
			return Router.Instance.GetAddressForRouting(domain.Address);
		}

		/// <summary>
		/// Performs the same resolution as the overload above, but traces the resulting routing
		/// address instead of the decorated domain name.
		/// </summary>
		private Address MapAddressForRouting(Address address)
		{
			Domain domain = NetManager.Domains.Redirector.GetRedirectedDomain(address);
			Address result = Router.Instance.GetAddressForRouting(domain.Address);
			trace.TraceEvent(TraceEventType.Verbose, 0, "UnmakeRoutes: mapped \"{0}\" to \"{1}\"", new object[]
			{
				address,
				result
			});
			return result;
		}

		public Result[] MakeRoutes(IEnumerable<Address> subjectsAddresses, RoutingBehaviour behaviour)
		{
			AddressedRoutesSpecifier specifier;
			// The constructor accepts any single style, including Undefined, so a set of
			// Undefined-style addresses passes construction but throws here.
			switch (ioStyle)
			{
			case NetworkTypes.RoutingAssignerArgs.IoStyle.Source:
				// For Source style the routed addresses go first and the subjects second; the
				// Destination case below reverses the order.
				specifier = new AddressedRoutesSpecifier(routedAddresses, subjectsAddresses);
				break;
			case NetworkTypes.RoutingAssignerArgs.IoStyle.Destination:
				specifier = new AddressedRoutesSpecifier(subjectsAddresses, routedAddresses);
				break;
			default:
				throw new ArgumentException("Provided addresses are of invalid I/O style", "subjectsAddresses");
			}
			specifier.Behaviour = (behaviour ?? DefaultBehaviour);
			// The description is only logged to the system event trace before the request is sent.
			string description = specifier.ToDecoratedString(routingContext.NetManager, SolraLor.DecoratedStringFlags.Subjects);
			SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Making routes: {0}", new object[]
			{
				description
			});
			return RoutingServer.MakeRoutes(specifier);
		}

		/// <summary>
		/// This is an iterator: no request is sent until the caller enumerates, and each address is
		/// processed only as the caller advances, so stopping early leaves later addresses
		/// untouched.
		/// </summary>
		public IEnumerable<Result[]> UnmakeAllRoutes()
		{
			foreach (Address address in routedAddresses)
			{
				trace.TraceEvent(TraceEventType.Information, 0, "UnmakeRoutes: processing routed domain \"{0}\"", new object[]
				{
					address
				});
				Domain domain = NetManager.Domains.Redirector.GetRedirectedDomain(address);
				string decoratedDomain = domain.ToDecoratedString(NetManager, SolraLor.DecoratedStringFlags.Default);
				string message = string.Format("Attempting to unmake routes within {0} (redirected from {1}).", decoratedDomain, address);
				trace.TraceEvent(TraceEventType.Verbose, 0, "UnmakeRoutes: {0}", new object[]
				{
					message
				});
				SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, message);
				// Targets the redirected domain's address rather than the original address, and
				// limits removal to routes of the local client identified by NetManager.LocalID.
				yield return RoutingServer.UnmakeAllRoutesOfClientWithinDomain(NetManager.LocalID, domain.Address, "UnmakeAllRoutes");
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					routingContext = null;
				}
			}
			finally
			{
				// The finally block makes base disposal run even if the cleanup above throws.
				base.Dispose(disposing);
			}
		}
	}
}
