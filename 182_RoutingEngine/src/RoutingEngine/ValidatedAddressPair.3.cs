/*
 * Pairs validated source addresses with validated destination addresses by position and decides
 * whether each pair can become a route. A pair is valid when the source validated Ok and the
 * destination validated Ok or would replace an existing route.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal class ValidatedAddressPair : INetDecoratable
    {
        private ValidatedAddress source;
        private ValidatedAddress dest;

        public ValidatedAddressPair()
        {
        }

        public ValidatedAddress Source
        {
            get { return source; }
            private set { source = value; }
        }

        public ValidatedAddress Dest
        {
            get { return dest; }
            private set { dest = value; }
        }

        public bool IsValid
        {
            get
            {
                // A pair missing either side is never valid.
                if (Source == null || Dest == null) return false;
                return this.Source.Result == Result.Ok && (this.Dest.Result == Result.Ok || this.IsReplacingExistingRoute);
            }
        }

        public bool IsReplacingExistingRoute
        {
            get { return Dest != null && Dest.Result == Result.ReplacesExistingRoute; }
        }

        /// <summary>
        /// Zip pairs the flattened lists index by index and stops at the shorter one. With three
        /// sources and two destinations, the third source gets no pair. The pairs are built lazily
        /// as the result is enumerated.
        /// </summary>
        public static IEnumerable<ValidatedAddressPair> Pair(
            ValidatedSourceAddresses sources, ValidatedDestinationAddresses destinations)
        {
            PriroraAssert.Assert(sources != null);
            PriroraAssert.Assert(destinations != null);
            return sources.FlattenedAddresses.Zip(destinations.FlattenedAddresses,
                (source, dest) => new ValidatedAddressPair { Source = source, Dest = dest });
        }

        public override string ToString()
        {
            return new System.Text.StringBuilder().Append("ValidatedAddressPair ").Append("[").Append(Source).Append("]").Append("[").Append(Dest).Append("]")
                .ToString();
        }

        /// <summary>
        /// Shows each side through the domains manager's Lookup of its address, rather than the raw
        /// address that ToString uses.
        /// </summary>
        public string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            return new System.Text.StringBuilder().Append("ValidatedAddressPair ").Append("[").Append(netManager.Domains.Lookup(Source.Address)).Append("]").Append("[")
                .Append(netManager.Domains.Lookup(Dest.Address)).Append("]").ToString();
        }
    }
}
