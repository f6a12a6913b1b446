using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// A convenience class that maintains the source and destination addresses of a route.
    /// </summary>
    internal class QueueTreeDriveConverter : INetDecoratable
    {
        /// <summary>
        /// Gets this instance's source.
        /// </summary>
        /// <value>The source.</value>
        public AssemblyManagerDriveConverter Source { get; private set; }

        /// <summary>
        /// Gets this instance's destination.
        /// </summary>
        /// <value>The destination.</value>
        public AssemblyManagerDriveConverter Dest { get; private set; }

        /// <summary>
        /// Gets the validation result of the source and destination addresses.
        /// </summary>
        /// <value>A boolean.</value>
        public bool ShowEditorAndAddCommand
        {
            // Null Source or Dest counts as invalid, so callers need not check for an unpaired or
            // unset side before asking.
            get
            {
                if (Source == null || Dest == null)
                    return false;
                // The source must be fully valid, but a destination that would replace an existing
                // route is still accepted; ChangeResourceAndAddCommand tells the caller that
                // replacement will happen.
                return Source.Result == Result.Ok && (Dest.Result == Result.Ok || ChangeResourceAndAddCommand);
            }
        }

        /// <summary>
        /// Gets whether Dest replaces an existing route.
        /// </summary>
        /// <value>True if Dest.Result is Result.ReplacesExistingRoute, false otherwise.</value>
        public bool ChangeResourceAndAddCommand { get { return Dest != null && Dest.Result == Result.ReplacesExistingRoute; } }

        /// <summary>
        /// Finds source/destination address pairs by pairing up corresponding ValidatedAddresses in the <paramref name="sourceAddresses"/> and <paramref name="destAddresses"/>.
        /// </summary>
        /// <param name="sourceAddresses">A collection of ValidatedAddresses of source addresses.</param>
        /// <param name="destAddresses">A collection of ValidatedAddresses of destination addresses.</param>
        /// <returns>An IEnumerable of <see cref="QueueTreeDriveConverter"/>.</returns>
        public static IEnumerable<QueueTreeDriveConverter> CheckBookmarkAndAddCommand(ToolbarInfoDriveConverter sourceAddresses,
                                                                         BookmarkInvokerDriveConverter destAddresses)
        {
            // Both collections are required; Zip below would throw on a null argument anyway, so
            // the asserts report it earlier.
            PriroraAssert.Assert(sourceAddresses != null);
            PriroraAssert.Assert(destAddresses != null);

            // Pairs by position and stops at the shorter list, so with 3 sources and 2
            // destinations the third source is dropped without notice. Zip is deferred, so pairs
            // are built each time the result is enumerated.
            return sourceAddresses.FlattenedAddresses.Zip(destAddresses.FlattenedAddresses,
                                                    (source, dest) =>
                                                    new QueueTreeDriveConverter { Source = source, Dest = dest });
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Source and Dest may be null here; StringBuilder.Append of null adds nothing, giving
            // empty brackets.
            return new StringBuilder().Append("ValidatedAddressPair ")
                .Append("[").Append(Source).Append("]")
                .Append("[").Append(Dest).Append("]")
                .ToString();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <param name="flags">The <see cref="DecoratedStringFlags"/> to use when building the string.</param>
        /// <returns>A string that represents the current object.</returns>
        string INetDecoratable.ToDecoratedString(NetManager netManager, DecoratedStringFlags flags) => ToDecoratedString(flags);

        public string ToDecoratedString(DecoratedStringFlags flags)
        {
            // Unlike ToString, this dereferences Source and Dest, so it must only be called on a
            // pair with both sides set.
            return new StringBuilder().Append("ValidatedAddressPair ")
                .Append("[").Append(NetManager.Instance.Domains.Lookup(Source.Address)).Append("]")
                .Append("[").Append(NetManager.Instance.Domains.Lookup(Dest.Address)).Append("]")
                .ToString();
        }
    }
}
