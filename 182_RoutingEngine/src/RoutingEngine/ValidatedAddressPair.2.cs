/*
 * Couples a validated source with a validated destination and tells whether a route can be made
 * from them. Pair matches sources to destinations by position in their flattened arrays.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.RoutingEngine
{
    internal class ValidatedAddressPair : INetDecoratable
    {
        #region public properties

        public ValidatedAddress Source { get; private set; }

        public ValidatedAddress Dest { get; private set; }

        /// <summary>
        /// Routable only when both sides exist, the source is Ok, and the destination is Ok or
        /// would replace an existing route. A source marked ReplacesExistingRoute is not enough.
        /// </summary>
        public bool IsRoutable
        {
            get
            {
                if ((Source == null) || (Dest == null))
                {
                    return false;
                }

                return (Source.Result == Result.Ok) && ((Dest.Result == Result.Ok) || (ReplacesExistingRoute));
            }
        }

        public bool ReplacesExistingRoute
        {
            get
            {
                return (Dest != null) && (Dest.Result == Result.ReplacesExistingRoute);
            }
        }

        #endregion

        #region public static methods

        public static IEnumerable<ValidatedAddressPair> Pair(SourceValidatedAddresses sources, DestinationValidatedAddresses destinations)
        {
            PriroraAssert.Assert(sources != null);
            PriroraAssert.Assert(destinations != null);

            // Zip is lazy and stops at the shorter array, so with three sources and two
            // destinations the third source gets no pair.
            return sources.FlattenedAddresses.Zip(destinations.FlattenedAddresses,
                (source, dest) => new ValidatedAddressPair { Source = source, Dest = dest });
        }

        #endregion

        public override string ToString()
        {
            return new StringBuilder().Append("ValidatedAddressPair ").Append("[").Append(Source).Append("]").Append("[").Append(Dest).Append("]").ToString();
        }

        /// <summary>
        /// Ignores flags and shows the domains looked up from each address rather than the raw
        /// addresses; SignalCompatibilityChecker uses this text in its traces.
        /// </summary>
        public string ToDecoratedString(DecoratedStringFlags flags)
        {
            return new StringBuilder().Append("ValidatedAddressPair ").Append("[").Append(NetManager.Instance.Domains.Lookup(Source.Address)).Append("]").Append("[").Append(NetManager.Instance.Domains.Lookup(Dest.Address)).Append("]").ToString();
        }
    }
}
