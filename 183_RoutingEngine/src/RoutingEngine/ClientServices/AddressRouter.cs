/*
 * Routes a fixed set of addresses that all share one I/O style to, or from, caller-supplied
 * subject addresses, using the routing server and net manager reached through an IRoutingContext.
 * The constructor takes a snapshot of the addresses and records their single style. MakeRoutes
 * uses that style to decide which side of the route the snapshot fills. UnmakeAllRoutes lazily
 * asks the server, one address at a time, to remove this client's routes in each address's
 * redirected domain. Dispose drops the context, so every call that goes through it needs to happen
 * before disposal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevices;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
   internal class AddressRouter : DisposableObject
   {
      /// <summary>
      /// Snapshot taken in the constructor; it always holds at least one address, and all of them
      /// have the same IOStyle.
      /// </summary>
      private readonly Address[] addresses;
      /// <summary>
      /// The one style shared by every address; MakeRoutes switches on it to set the argument
      /// order.
      /// </summary>
      private readonly IoStyle ioStyle;
      private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("AddressRouter", SourceLevels.Information);

      public AddressRouter(IEnumerable<Address> addresses, IRoutingContext routingContext)
      {
         PriroraAssert.Assert(addresses != null, "addresses != null");
         PriroraAssert.Assert(routingContext != null, "routingContext != null");
         this.routingContext = routingContext;

         // Reads the caller's sequence once, so later changes to it don't affect this router.
         this.addresses = addresses.ToArray();
         if (this.addresses.Length == 0)
         {
            throw new ArgumentException("At least one Address is required", "addresses");
         }
         // If any two addresses differ in style, more than one value survives Distinct. For
         // example, two Output addresses and one Input address give two styles, and the
         // constructor throws.
         var ioStyles = (from item in this.addresses select item.IOStyle).Distinct().ToArray();
         if (ioStyles.Length != 1)
         {
            throw new ArgumentException("Provided addresses are of mixed I/O style", "addresses");
         }
         this.ioStyle = ioStyles.First();
      }

      /// <summary>
      /// Set in the constructor and cleared in Dispose; both properties below read through it.
      /// </summary>
      private IRoutingContext routingContext;
      private RoutingServer RoutingServer
      {
         get { return routingContext.RoutingServer; }
      }

      private NetManager NetManager
      {
         get { return routingContext.NetManager; }
      }

      /// <summary>
      /// Resolves the address's redirected domain, then asks the context for the address to route
      /// with. The out parameter returns the domain's decorated text so callers can log it.
      /// </summary>
      private Address MapToRoutingAddress(Address address, out string domainDescription)
      {
         Domain redirectedDomain = NetManager.Domains.Redirector.GetRedirectedDomain(address);
         domainDescription = redirectedDomain.ToDecoratedString(NetManager);
         trace.TraceEvent(TraceEventType.Verbose, 0,
            string.Format("UnmakeRoutes: mapped \"{0}\" to \"{1}\"", address, domainDescription));
         return routingContext.GetAddressForRouting(redirectedDomain.Address);
      }

      private Address MapToRoutingAddress(Address address)
      {
            Domain redirectedDomain =                  NetManager.Domains.Redirector.GetRedirectedDomain(address);
         var result = routingContext.GetAddressForRouting(redirectedDomain.Address);
         trace.TraceEvent(TraceEventType.Verbose, 0,
            string.Format("UnmakeRoutes: mapped \"{0}\" to \"{1}\"", address, result));
         return result;
      }

      /// <summary>
      /// Used when MakeRoutes is given a null behaviour.
      /// </summary>
      private static readonly RoutingBehaviour defaultBehaviour =
            new RoutingBehaviour(FailurePolicy.Ignore);
      public Result[] MakeRoutes(IEnumerable<Address> subjectsAddresses, RoutingBehaviour behaviour)
      {
         PriroraAssert.Assert(subjectsAddresses != null);

         AddressedRoutesSpecifier specifier;
         // For Output, the router's own addresses are the first argument and the subjects the
         // second; for Input the order is swapped. The constructor accepts any uniform style, so
         // any other style is rejected only here.
         switch (ioStyle)
         {
            case IoStyle.Output:
               specifier = new AddressedRoutesSpecifier(addresses, subjectsAddresses);
               break;

            case IoStyle.Input:
               specifier = new AddressedRoutesSpecifier(subjectsAddresses, addresses);
               break;

            default:
               throw new ArgumentException("Provided addresses are of invalid I/O style", "subjectsAddresses");
         }
         specifier.Behaviour = behaviour ?? defaultBehaviour;

         // Built with contextual domain prefixing, and used only for the trace message.
         var description = specifier.ToDecoratedString(routingContext.NetManager, DecoratedStringFlags.UseContextualDomainPrefixing);

         trace.TraceEvent(TraceEventType.Information, 0, "Making routes: "+description);

         // Returns the server's result array without changes.
         return RoutingServer.MakeRoutes(specifier);
      }

      /// <summary>
      /// An iterator: nothing runs until it is enumerated. It yields one Result[] per stored
      /// address, in array order, and resolves each redirect at that moment.
      /// </summary>
      public IEnumerable<Result[]> UnmakeAllRoutes()
      {
         foreach (var address in this.addresses)
         {
            trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("UnmakeRoutes: processing routed domain \"{0}\"", address));
            var redirectedDomain = NetManager.Domains.Redirector.GetRedirectedDomain(address);
            var domainText = redirectedDomain.ToDecoratedString(NetManager);
            var message = string.Format("Attempting to unmake routes within {0} (redirected from {1}).", domainText, address);
            trace.TraceEvent(TraceEventType.Information, 0, message);
            // Passes the net manager's local id with the redirected domain's address, not the
            // stored address itself.
            yield return RoutingServer.UnmakeAllRoutesOfClientWithinDomain(NetManager.LocalId, redirectedDomain.Address, "UnmakeAllRoutes");
         }
      }

      protected override void Dispose(bool canDisposeManagedResources)
      {
         try
         {
            // Only the managed path clears the context. The finally block makes sure base.Dispose
            // runs even if this part throws.
            if (canDisposeManagedResources)
            {
               this.routingContext = null;
            }
         }

         finally
         {
            base.Dispose(canDisposeManagedResources);
         }
      }
   }
}
