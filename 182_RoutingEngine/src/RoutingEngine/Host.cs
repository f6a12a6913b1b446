/*
 * Defines a validated address entry (an address plus its Result) and a source/destination pair of
 * such entries. SortToolboxAndReplaceDomain builds the pairs by position from the flat component
 * arrays of a source manager and a destination manager. Each pair then reports from the two
 * results whether a route may be made and whether it would displace an existing one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Mutable holder filled through object initializers by the validation code.
    /// </summary>
    internal class PluginOptionsDirectoryManager
    {
        private Address addressAndMessageId;
        private Result resultAndErrorID;

        public PluginOptionsDirectoryManager()
        {
        }

        public Address Address {
            get { return addressAndMessageId; }
            set { addressAndMessageId = value; }

        }

        public Result Result {
            get { return resultAndErrorID; }
            set { resultAndErrorID = value; }
        }

        public override string ToString()
        {
            // Renders as the address followed by the result in brackets.
            return new StringBuilder().Append(Address).Append(" [").Append(Result).Append("]").ToString();
        }
    }

    internal class TeltanexOptionsDirectoryManager : INetDecoratable
    {
        private PluginOptionsDirectoryManager urlTokenAndErrorID;
        private PluginOptionsDirectoryManager captionPositionAndErrorID;

        public TeltanexOptionsDirectoryManager() {}

        public PluginOptionsDirectoryManager Source
        {
            get { return urlTokenAndErrorID; }
            private set { urlTokenAndErrorID = value; }
        }

        public PluginOptionsDirectoryManager Dest
        {
            get { return captionPositionAndErrorID; }
            private set { captionPositionAndErrorID = value; }
        }

        /// <summary>
        /// Example: source Ok and dest ReplacesExistingRoute gives true. Source Ok and dest
        /// anything else but Ok gives false, and so does a pair with either entry unset.
        /// </summary>
        public bool SaveLineAndReplaceDomain
        {
            get
            {
                return (Source != null && Dest != null)
                    && Source.Result == Result.Ok
                    && (Dest.Result == Result.Ok || this.DeletePartitionAndReplaceDomain);
            }
        }

        /// <summary>
        /// True only when the destination's result says a new route would replace one already
        /// there.
        /// </summary>
        public bool DeletePartitionAndReplaceDomain
        {
            get
            {
                return Dest != null
                    && Dest.Result == Result.ReplacesExistingRoute;
            }
        }

        /// <summary>
        /// Pairing is by position via Zip, which stops at the shorter sequence. For example, 3
        /// source components and 2 destination components give 2 pairs, and the third source is
        /// dropped. The result is lazy and reads both flat arrays at enumeration.
        /// </summary>
        public static IEnumerable<TeltanexOptionsDirectoryManager> SortToolboxAndReplaceDomain(
            ProjectQueueDirectoryManager issue,
            MenuItemTokenDirectoryManager callReference)
        {
            PriroraAssert.Assert(issue != null);
            PriroraAssert.Assert(callReference != null);

            return issue.FlattenedAddresses.Zip(
                callReference.FlattenedAddresses,
                (callerSource, callerDest) =>
                    new TeltanexOptionsDirectoryManager()
                    {
                        Source = callerSource,
                        Dest = callerDest
                    });
        }

        public override string ToString()
        {
            return new StringBuilder().Append("ValidatedAddressPair ").Append("[")
                .Append(Source)
                .Append("]")
                .Append("[")
                .Append(Dest).
                Append("]").ToString();
        }

        /// <inheritdoc />
        public string ToDecoratedString(DecoratedStringFlags flags)
        {
            // Reads Source.Address and Dest.Address directly, so both entries must be set before
            // this is called.
            return new StringBuilder().Append("ValidatedAddressPair ").Append("[")
                .Append(NetManager.Instance.Domains.Lookup(Source.Address))
                .Append("]")
                .Append("[")
                .Append(NetManager.Instance.Domains.Lookup(Dest.Address))
                .Append("]").ToString();

        }
    }
}
