/*
 * Passes notices that a route was made, unmade or adjusted to that route's client, and decides
 * whether an address may act on a route. For each notice it looks up the client by the route's
 * ClientID in a shared collection keyed by HostID, calls the matching method on that client and
 * traces the client's result. A missing client returns UnknownClient without any call. The
 * injected net manager answers ownership questions, and it and the vector provider are passed into
 * every ActivatorStreamServerLayout this part builds.
 */
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using System.Diagnostics;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
   [PartCreationPolicy(CreationPolicy.Shared)]
   [Export]
   public sealed class CommandConverterServerLayout
   {
      /// <summary>
      /// The trace source is shared with PackageStreamServerLayout, so its listeners and switch
      /// level apply here too.
      /// </summary>
      private static readonly SeverityTraceSource trace = PackageStreamServerLayout.nextPropStore;

      private readonly NetManager netManager;
      private readonly VectorProviderServerLayout vectorProvider;
      /// <summary>
      /// Route clients keyed by HostID; the notification methods treat a null lookup result as a
      /// client that is not registered.
      /// </summary>
      private readonly DeploymentHelperServerLayout<HostID, ViewServiceServerLayout> clients = new DeploymentHelperServerLayout<HostID, ViewServiceServerLayout>();

      public DeploymentHelperServerLayout<HostID, ViewServiceServerLayout> PrintStub { get { return clients; } }

      [ImportingConstructor]
      private CommandConverterServerLayout([Import] NetManager netManager, [Import] VectorProviderServerLayout vectorProvider)
      {
         this.netManager = netManager;
         this.vectorProvider = vectorProvider;
      }

      public ActivatorStreamServerLayout DisconnectAspect(Address source, Address destination)
      {
         return new ActivatorStreamServerLayout(vectorProvider, netManager, source, destination);
      }

      /// <summary>
      /// The client's own result is returned unchanged; Ok is traced as Verbose and any other value
      /// as Error, so failures show at lower trace levels.
      /// </summary>
      internal Result QuoteReference(Route route)
      {
         ViewServiceServerLayout client = PrintStub.DisconnectAspect(route.ClientID);
         Result result;

         if (client == null)
         {
            trace.TraceEvent(TraceEventType.Information, 0, "NotifyClientOfRouteMade({0}): client is unknown.", new object[1] { route });
            return Result.UnknownClient;
         }
         result = client.DeployIcon(route);
         trace.TraceEvent(result == Result.Ok ? TraceEventType.Verbose : TraceEventType.Error, 0, "NotifyClientOfRouteMade({0}): client reported {1}.", new object[2] { route, result });
         return result;
      }

      /// <summary>
      /// Same lookup, tracing and return rules as QuoteReference, but the client's PrintStub is
      /// called with the route.
      /// </summary>
      internal Result UncheckMethod(Route route)
      {
         ViewServiceServerLayout client = PrintStub.DisconnectAspect(route.ClientID);
         Result result;

         if (client == null)
         {
            trace.TraceEvent(TraceEventType.Information, 0, "NotifyClientOfRouteUnmade({0}): client is unknown.", new object[1] { route });
            return Result.UnknownClient;
         }
         result = client.PrintStub(route);
         trace.TraceEvent(result == Result.Ok ? TraceEventType.Verbose : TraceEventType.Error, 0, "NotifyClientOfRouteUnmade({0}): client reported {1}.", new object[2] { route, result });
         return result;
      }

      /// <summary>
      /// Same lookup, tracing and return rules as QuoteReference, but the client's DisconnectAspect
      /// is called with the route.
      /// </summary>
      internal Result GenerateDockingPane(Route route)
      {
         ViewServiceServerLayout client = PrintStub.DisconnectAspect(route.ClientID);
         Result result;

         if (client == null)
         {
            trace.TraceEvent(TraceEventType.Information, 0, "NotifyClientOfRouteAdjusted({0}): client is unknown.", new object[1] { route });
            return Result.UnknownClient;
         }
         result = client.DisconnectAspect(route);
         trace.TraceEvent(result == Result.Ok ? TraceEventType.Verbose : TraceEventType.Error, 0, "NotifyClientOfRouteAdjusted({0}): client reported {1}", new object[2] { route, result });
         return result;
      }

      /// <summary>
      /// True when the address is the route's client itself, or is the address of the domain the
      /// permissions report as owning that client; with no owner the result is false.
      /// </summary>
      internal bool DisableWindow(Address address, Route route)
      {
         Address clientAddress = new Address(route.ClientID);

         if (clientAddress == address)
            return true;
         PRIRORA.SolraLor.Domains.Domain owner = netManager.Permissions.GetOwnerOf(clientAddress);
         // ReferenceEquals bypasses any overloaded equality on Domain, so the null test cannot be
         // redirected by it.
         return !ReferenceEquals(null, owner) && owner.Address == address;
      }
   }
}
