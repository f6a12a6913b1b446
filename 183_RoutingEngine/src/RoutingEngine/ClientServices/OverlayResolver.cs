using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
   /// <summary>Provides methods to handle resolving of address overlays</summary>
   internal class OverlayResolver : DisposableObject
   {
      /// <summary>trace source used for error/trace notification in this class</summary>
      private static readonly SeverityTraceSource TraceSrc = new SeverityTraceSource("AddressRouter", SourceLevels.Information);

      /// <summary>Use this instance of <see cref="RoutingBehaviour"/> if none is specified</summary>
      private static readonly RoutingBehaviour DefaultRoutingBehaviour = new RoutingBehaviour();

      /// <summary>Address array containing the C/S/C subjects addresses on which all service operations are performed</summary>
      private readonly Address[] _subjectsAddresses;

      /// <summary>I/O style of this resolver</summary>
      /// <remarks>Determined based on I/O style of first provided address.</remarks>
      private readonly IoStyle _ioStyle;

      /// <summary>Routing context used for making and unmaking routes</summary>
      private IRoutingContext _routingContext;

      /// <summary>Gets <see cref="RoutingServer"/> instance from routing context</summary>
      private RoutingServer RoutingServer
      {
         get { return _routingContext.RoutingServer; }
      }

      private NetManager NetManager
      {
         get { return _routingContext.NetManager; }
      }

      /// <summary>Initializes a new instance of the <see cref="OverlayResolver"/> class</summary>
      /// <param name="subjectsAddresses">Collection of addresses to be resolved each time and overlay routing action is be performed</param>
      /// <param name="routingContextSub">Routing Context which will be used to make/unmake routes</param>
      /// <exception cref="ArgumentException">Thrown if collection of addresses is empty or of mixed I/O style.</exception>
      public OverlayResolver(IEnumerable<Address> subjectsAddresses, IRoutingContext routingContextSub)
      {
         PriroraAssert.Assert(subjectsAddresses != null, "addresses != null");
         PriroraAssert.Assert(routingContextSub != null, "routingContext != null");

         _routingContext = routingContextSub;
         // The array is taken once here so the sequence is enumerated only once and later calls
         // see a fixed set, even if the caller's collection changes.
         _subjectsAddresses = subjectsAddresses.ToArray();
         if (_subjectsAddresses.Length == 0)
         {
            throw new ArgumentException("At least one Address is required", "addresses");
         }

         // All addresses must share one I/O style, because it alone decides which side of each
         // route the subject addresses take in MakeSelfRoutes.
         var ioStyles = _subjectsAddresses.Select(addr => addr.IOStyle).Distinct().ToArray();
         if (ioStyles.Length != 1)
         {
            throw new ArgumentException("Provided addresses are of mixed I/O style", "addresses");
         }
         _ioStyle = ioStyles.First();
      }

      #region public

      /// <summary>
      /// Resolves the redirected domain and also returns its decorated text, for callers that want
      /// to log the domain rather than the routing address.
      /// </summary>
      private Address ResolveAddressFromDomain(Address addressToResolve, out string stringRepresentation)
      {
         Domain domain = NetManager.Domains.Redirector.GetRedirectedDomain(addressToResolve);
         stringRepresentation = domain.ToDecoratedString(NetManager);
         TraceSrc.TraceEvent(
            TraceEventType.Verbose, 0, String.Format("UnmakeRoutes: mapped \"{0}\" to \"{1}\"", addressToResolve, stringRepresentation));

         // The route is made against the routing address of the redirected domain, not against the
         // address that was passed in.
         return _routingContext.GetAddressForRouting(domain.Address);
      }

      private Address ResolveAddressFromDomain(Address addressToResolve)
      {
         Domain domain = NetManager.Domains.Redirector.GetRedirectedDomain(addressToResolve);
         var ret = _routingContext.GetAddressForRouting(domain.Address);
         TraceSrc.TraceEvent(
            TraceEventType.Verbose, 0, String.Format("UnmakeRoutes: mapped \"{0}\" to \"{1}\"", addressToResolve, ret));

         return ret;
      }

      /// <summary>Makes routes between <see cref="_subjectsAddresses"/> and the given active addresses, in the direction given by the I/O style.</summary>
      public Result[] MakeSelfRoutes(IEnumerable<Address> activeSubjectsAddresses, RoutingBehaviour behaviour)
      {
         PriroraAssert.Assert(activeSubjectsAddresses != null);
         AddressedRoutesSpecifier rapcv;

         // Senders become the route sources and receivers the destinations; with two senders A, B
         // and one active address X, routes go A to X and B to X.
         switch(_ioStyle)
         {
            case IoStyle.Sender:
               rapcv = new AddressedRoutesSpecifier(_subjectsAddresses, activeSubjectsAddresses);
               break;
            case IoStyle.Receiver:
               rapcv = new AddressedRoutesSpecifier(activeSubjectsAddresses, _subjectsAddresses);
               break;
            default:
               // This also catches both / unknown
               throw new ArgumentException("Provided addresses are of invalid I/O style", "subjectsAddresses");
         }

         // A null behaviour falls back to one shared default instance, so the server always
         // receives a behaviour.
         rapcv.Behaviour = behaviour ?? DefaultRoutingBehaviour;

         string str = rapcv.ToDecoratedString(_routingContext.NetManager, DecoratedStringFlags.Verbose);
         TraceSrc.TraceEvent(TraceEventType.Information, 0, String.Format("Making routes: {0}", str));
         return RoutingServer.MakeRoutes(rapcv);
      }

      /// <summary>Unmakes all routes of the local client within the redirected domain
      /// of each <see cref="Address"/> stored in '_subjectsAddresses'.</summary>
      /// <returns>Sequence of <see cref="Result"/> arrays returned from <see cref="PRIRORA.RoutingEngine.RoutingServer.UnmakeAllRoutesOfClientWithinDomain"/>.</returns>
      public IEnumerable<Result[]> UnmakeAllClientRoutesForAddresses()
      {
         // This is an iterator: nothing is unmade until the caller enumerates it, and each domain
         // is processed as its result is pulled.
         foreach(var subjAdress in _subjectsAddresses)
         {
            TraceSrc.TraceEvent(TraceEventType.Verbose, 0, String.Format("UnmakeRoutes: processing routed domain \"{0}\"", subjAdress));

            Domain rdomain = NetManager.Domains.Redirector.GetRedirectedDomain(subjAdress);
            string dom = rdomain.ToDecoratedString(NetManager);
            string msg = String.Format("Attempting to unmake routes within {0} (redirected from {1}).", dom, subjAdress);
            TraceSrc.TraceEvent(TraceEventType.Information, 0, msg);

            // Only routes of the local client are removed, and they are looked up by the
            // redirected domain address, not the subject address.
            yield return RoutingServer.UnmakeAllRoutesOfClientWithinDomain(NetManager.LocalId, rdomain.Address, "UnmakeAllRoutes");
         }
      }

      /// <summary>Unmakes routes between the subject addresses and the given client addresses.</summary>
      /// <param name="addresses">collection of addresses to process</param>
      /// <returns>array of array of results from <see cref="PRIRORA.RoutingEngine.RoutingServer.UnmakeRoutes"/></returns>
      public IEnumerable<Result[]> UnmakeRoutesOfClient(IEnumerable<Address> addresses)
      {
         var sources = _subjectsAddresses.ToList();
         // Destinations are resolved and materialised at once, so each redirect is looked up a
         // single time however many sources there are.
         var destinations = addresses.Select(ad => ResolveAddressFromDomain(ad)).ToList();

         // The query is lazy, and one UnmakeRoutes call is made per source and destination pair.
         // Each call still matches against all destinations, so with several destinations the same
         // routes are requested more than once.
         return from src in sources
                from dest in destinations
                // Exclude FullyMasked address as source to prevent "UnmakeRoutes everything" side-effect.
                where src != Address.FullyMasked
                select RoutingServer.UnmakeRoutes(src, (his) => destinations.Any(his.EqualsOrNests));
      }
      #endregion // public

      /// <inheritdoc />
      protected override void Dispose(bool canDisposeManagedResources)
      {
         try
         {
            if(canDisposeManagedResources)
            {
               // Dropping the context makes later use of RoutingServer or NetManager fail with a
               // null reference instead of reaching a disposed context.
               _routingContext = null;
            }
         }
         finally
         {
            // The base dispose runs even if clearing the fields throws.
            base.Dispose(canDisposeManagedResources);
         }
      }
   }
}
