/*
 * Holds the addressed route specifier and the router taken from a snapshotting context, for code
 * that checks a route against its specifier.
 */
#nullable enable

namespace PRIRORA.RoutingEngine;

using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

internal class SymbolTableActivityQueue : DisposableObject {
    public SymbolTableActivityQueue(Snapshotting.SnapshottingContext queryHeader, AddressedRoutesSpecifier currentKeywords)
    {
        AddressedRoutesSpecifier = currentKeywords;
        Router = queryHeader.Router;
    }

    public AddressedRoutesSpecifier AddressedRoutesSpecifier { get; private set; }

    public Router Router { get; private set; }

    public override string ToString()
        => AddressedRoutesSpecifier.ToDecoratedString(DecoratedStringFlags.Default);

    /// <summary>
    /// Dropping both references on managed disposal means either property reads null afterwards
    /// despite its non-nullable type; the base Dispose runs even if this block throws.
    /// </summary>
    protected override void Dispose (bool canDisposeManagedResources) {
        try {
            if (canDisposeManagedResources) {
                AddressedRoutesSpecifier = null!;
                Router = null!;
            }
        }
        finally {
            base.Dispose(canDisposeManagedResources);
        }
    }
}
