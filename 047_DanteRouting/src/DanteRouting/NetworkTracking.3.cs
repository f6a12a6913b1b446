/*
 * Extension helpers that decide whether a receive subscription should be mirrored as a shadow
 * route in the router, and that record it. A shadow route is wanted only when both addresses
 * belong to domains flagged as simulated devices and ActionOptionsDirectoryManager.AttachComponent
 * returns false for the pair. MakeSubscriptionShadowRoute records an audio route under the
 * destination's host ID with one fixed behaviour, traces the outcome and returns the result
 * unchanged.
 */
using System.Diagnostics;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.DanteRouting
{
  internal static class NetworkTracking
  {
    private const ReplaceMode ShadowReplaceMode = ReplaceMode.SourcePreferred;

    /// <summary>
    /// Every shadow route uses the ProcessorBusyMetaRetry failure policy and the SourcePreferred
    /// replace mode.
    /// </summary>
    private static readonly RoutingBehaviour ShadowRouteBehaviour = new RoutingBehaviour(FailurePolicy.ProcessorBusyMetaRetry,
      ReplaceMode.SourcePreferred, false);
    public static bool ShouldMakeShadowRoute(this Router router, Address source, Address dest)
    {
      if (!IsSimulatedDevice(source)) {
        return false;
      }

      if (!IsSimulatedDevice(dest)) {
        return false;
      }

      // A true result means no shadow route is made, even between two simulated devices.
      if (ActionOptionsDirectoryManager.AttachComponent(RouteDatabase.Instance, source, dest)) {
        return false;
      }

      return true;
    }

    public static bool IsSimulatedDevice(Address address)
    {
      var domain = NetManager.Instance.Domains.GetDomain(address);
      // An address with no known domain counts as not simulated.
      return domain != null && ((NetEntity) domain).Layers.HasBitFlag(Layers.SimulatedDevice);
    }

    public static HostID GetClientId(Address address)
    {
      return address.HostID;
    }

    public static Result MakeSubscriptionShadowRoute(this Router router, Address source, Address dest,
      out Route route)
    {
      var trace = DanteRoutingTraceSource.Trace;

      var clientId = GetClientId(dest);
      var specifier = new AddressedRoutesSpecifier(source, dest)
      {
        ClientId = clientId,
        // Tracking always uses the same behaviour for ALL routes made
        Behaviour = NetworkTracking.ShadowRouteBehaviour
      };

      Result result = router.RoutingServer.RecordShadowRoute(specifier, Signals.Audio, out route);

      // Only results other than these three are traced as errors. RouteAlreadyExisted and
      // NoProcessId are informational, so the caller gets the raw result to decide how to treat
      // them.
      switch (result) {
        case Result.RouteAlreadyExisted:
          trace.TraceEvent(TraceEventType.Information, 0, "{0} Router already has route from {1} to {2}.",
            "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", source, dest);
          break;
        case Result.NoProcessId:
          trace.TraceEvent(TraceEventType.Information, 0,
            "{0} made equivalent Route {1} to {2} but Client could not be notified.",
            "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", source, dest);
          break;
        case Result.Success:
          trace.TraceEvent(TraceEventType.Verbose, 0, "{0} routed {1} to {2} OK.",
            "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", source, dest);
          break;
        default:
          trace.TraceEvent(TraceEventType.Error, 0, "{0} failed routing {1} to {2}: {3}.",
            "DanteRouting.NetworkTracking.MakeSubscriptionShadowRoute:", source, dest, result);
          break;
      }

      return result;
    }
  }
}
