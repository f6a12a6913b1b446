using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Stores information about validation of the source and dest Addresses of a domain or route, using
    /// <see cref="ValidatedAddress"/> objects that describe the result of a given validation.
    /// <para />
    /// Also provides some convenient methods in dealing with sets of AddressPairs.
    /// </summary>
    class ValidatedAddressPair : INetDecoratable
    {
        ValidatedAddress source;
        ValidatedAddress dest;

        /// <summary>
        /// Gets or sets validation information about the source of a pair of validated addresses.
        /// </summary>
        public ValidatedAddress Source
        {
            get { return source; }

            private set { source = value; }
        }

        /// <summary>
        /// Gets or sets validation information about the destination of a pair of validated addresses.
        /// </summary>
        public ValidatedAddress Dest
        {
            get { return dest; }

            private set { dest = value; }
        }

        /// <summary>
        /// Indicates whether the source and dest of the pair are independently valid.
        /// </summary>
        public bool AreAddressesValid
        {
            get
            {
                // A pair counts as valid when the destination would need an existing route
                // replaced, but the source must be plainly Ok.
                return Source != null && Dest != null && Source.Result == Result.Ok &&
               (Dest.Result == Result.Ok || RequiresReplacingExistingRoute);
            }
        }

        /// <summary>
        /// Indicates whether the dest is valid, but would require replacing an existing route
        /// in order to add a route to this dest.
        /// </summary>
        public bool RequiresReplacingExistingRoute
        {
            get { return Dest != null && Dest.Result == Result.ReplacesExistingRoute; }
        }

        /// <summary>
        /// Zips together a pair of sequences of validated addresses to produce a sequence of validated address pairs.
        /// </summary>
        /// <param name="validatedSources"></param>
        /// <param name="validatedDests"></param>
        /// <returns></returns>
        public static IEnumerable<ValidatedAddressPair> ZipAddresses(
            ValidatedSourceAddressList validatedSources, ValidatedDestAddressList validatedDests)
        {
            PriroraAssert.Assert(validatedSources != null);
            PriroraAssert.Assert(validatedDests != null);
            // Zip stops at the shorter list, so surplus sources or destinations are silently
            // dropped and pairing is by position only.
            return validatedSources.FlattenedAddresses.Zip(
                validatedDests.FlattenedAddresses,
                (source, dest) => new ValidatedAddressPair { Source = source, Dest = dest });
        }

        /// <summary>
        /// Overrides <see cref="object.ToString"/>.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return
                new StringBuilder().Append("ValidatedAddressPair [")
                                   .Append(Source)
                                   .Append("][")
                                   .Append(Dest)
                                   .Append("]")
                                   .ToString();
        }

        /// <summary>
        /// Describes the pair using the domains that the source and dest addresses look up to.
        /// </summary>
        /// <returns></returns>
        public string ToDecoratedString(DecoratedStringFlags flags)
        {
            // Unlike ToString, this looks both addresses up in the domain manager and needs Source
            // and Dest to be non-null.
            return new StringBuilder().Append("ValidatedAddressPair [")
                .Append(NetManager.Instance.Domains.Lookup(Source.Address))
                .Append("][")
                .Append(NetManager.Instance.Domains.Lookup(Dest.Address))
                .Append("]")
                .ToString();
        }
    }
}
