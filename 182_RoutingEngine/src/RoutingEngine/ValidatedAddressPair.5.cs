/*
 * Joins validated sources with validated destinations position by position and reports whether
 * each pair can be routed, either directly or by replacing an existing route.
 */
using PRIRORA.SolraLor;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine {
  internal class ValidatedAddressPair : INetDecoratable {
    [CanBeNull]
    private ValidatedAddress source;
    [CanBeNull]
    private ValidatedAddress dest;

    public ValidatedAddressPair() {
    }

    public ValidatedAddress Source {
      get { return source; }
      private set { source = value; }
    }

    public ValidatedAddress Dest {
      get { return dest; }
      private set { dest = value; }
    }

    public bool IsRoutable {
      get {
        // Both sides must be present and the source must be Ok; the destination must be Ok or
        // marked as replacing an existing route.
        return Source != null && Dest != null && Source.Result == Result.Ok && (Dest.Result == Result.Ok || IsReplacingExistingRoute);
      }
    }

    public bool IsReplacingExistingRoute {
      get { return Dest != null && Dest.Result == Result.ReplacesExistingRoute; }
    }

    public static IEnumerable<ValidatedAddressPair> Pair([NotNull] ValidatedSources sources, [NotNull] ValidatedDestinations destinations) {
      PriroraAssert.Assert(sources != null);
      PriroraAssert.Assert(destinations != null);
      // The i-th flattened source is paired with the i-th flattened destination and pairing stops
      // at the shorter list, e.g. three sources and two destinations give two pairs and drop the
      // third source; the sequence is lazy.
      return sources.FlattenedAddresses.Zip(destinations.FlattenedAddresses, (source, dest) => new ValidatedAddressPair {Source = source, Dest = dest});
    }

    #region object
    public override string ToString() {
      return new StringBuilder().Append("ValidatedAddressPair ").Append("[").Append(Source).Append("]").Append("[").Append(Dest).Append("]").ToString();
    }
    #endregion

    public string ToDecoratedString(SolraLor.NetManager netManager, DecoratedStringFlags flags) {
      // Source and Dest are dereferenced without null checks, so this assumes both are set, as
      // they are for pairs built by Pair.
      return new StringBuilder().Append("ValidatedAddressPair ")
        .Append("[").Append(netManager.Domains.Lookup(Source.Address)).Append("]")
        .Append("[").Append(netManager.Domains.Lookup(Dest.Address)).Append("]").ToString();
    }
  }
}
