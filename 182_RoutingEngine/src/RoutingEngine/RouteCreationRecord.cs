using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.UtilsLib;


namespace PRIRORA.RoutingEngine {
  /// <summary>
  /// Records the specifier and the router that were used to make a route.
  /// </summary>
  /// <remarks>
  /// Disposing of this record releases its references to the specifier and the router.
  /// </remarks>
  internal class RouteCreationRecord : DisposableObject {
    private AddressedRoutesSpecifier addressedRoutesSpecifier;

    /// <summary>
    /// Initialise the object.
    /// </summary>
    /// <param name="context">The snapshotting context that supplies the router.</param>
    /// <param name="specifier">The specifier that was used to make the route.</param>
    public RouteCreationRecord(SnapshottingContext context, AddressedRoutesSpecifier specifier) {
      // The context is read only at construction; the record keeps the router it held at that
      // moment.
      this.AddressedRoutesSpecifier = specifier;
      this.Router = context.Router;
    }

    /// <summary>
    /// Get the specifier that was used to create (some proportion of) the route.
    /// </summary>
    public AddressedRoutesSpecifier AddressedRoutesSpecifier {
      get => addressedRoutesSpecifier;
      private set => addressedRoutesSpecifier = value;
    }

    private Router router;
    /// <summary>
    /// The router that was used to make the route(s).
    /// </summary>
    public Router Router {
      get => router;
      private set => router = value;
    }

    /// <summary>
    /// Verbose printing 
    /// </summary>
    public override string ToString() => AddressedRoutesSpecifier.ToDecoratedString();

    /// <summary>
    /// Dispose of managed resources.
    /// </summary>
    /// <param name="canDisposeManagedResources">Whether managed resources may be released.</param>
    protected override void Dispose(bool canDisposeManagedResources) {
      // The finally ensures the base disposal runs even if clearing the references throws.
      try {
        if (canDisposeManagedResources) {
          // The references are dropped only on explicit disposal, not from a finaliser; ToString
          // fails after this because the specifier is null.
          this.AddressedRoutesSpecifier = null; 
          this.Router = null;
        }
      } finally {
        base.Dispose(canDisposeManagedResources);
      }
    }
  } // RouteCreationRecord
}
