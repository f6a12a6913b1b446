/*
 * Holds a route together with the routing context it belongs to, and formats the route in detail
 * through that context's network manager. Dispose clears both references, after which ToString
 * throws ObjectDisposedException because the context is gone.
 */
using JetBrains.Annotations;
using System;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine {
  [UsedImplicitly]
  internal sealed class RouteStateChanger : IDisposable {
    private Route route;
    private IRoutingContext ctx;

    public RouteStateChanger([NotNull] Route route, [NotNull] IRoutingContext ctx) {
      Route = route;
      Context = ctx;
    }

    public Route Route {
      get { return route; }
      private set { route = value; }
    }

    public IRoutingContext Context {
      get { return ctx; }
      private set { ctx = value; }
    }

    private NetManager CurrentNetManager {
      get {
        // This local shadows the field and reads through the property, so a disposed instance is
        // detected by the null check.
        IRoutingContext ctx = Context;
        if (ctx == null) {
          throw new ObjectDisposedException("RouteStateChanger has been disposed");
        }
        return ctx.NetManager;
      }
    }

    public override string ToString() {
      return Route.ToDecoratedString(CurrentNetManager, DecoratedStringFlags.Detail);
    }

    #region Dispose Pattern
    ~RouteStateChanger() {
      Dispose(false);
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool isDisposing) {
      // On the finalizer path nothing is done; the references are only cleared by an explicit
      // Dispose.
      if (!isDisposing) {
        return;
      }

      Context = null;

      // Set reference fields to null

      Route = null;
    }
    #endregion
  }
}
