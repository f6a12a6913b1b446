using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Represents a tentatively approved route between source & dest domains.
    /// </summary>
    internal class DomainEditorOutlineAttribute : INetDecoratable
    {
        private PageCollectionOutlineAttribute source;
        private PageCollectionOutlineAttribute dest;

        public DomainEditorOutlineAttribute()
        {
        }

        public PageCollectionOutlineAttribute Source
        {
            get { return source; }
            private set { source = value; }
        }

        public PageCollectionOutlineAttribute Dest
        {
            get { return dest; }
            private set { dest = value; }
        }

        /// <summary>
        /// True if the validation process has determined that both
        /// the source and dest portions of this route are okay for
        /// routing.
        /// </summary>
        /// <seealso cref="OpenMemoryAndReplacePage"/>
        public bool ChangeToolboxAndReplacePage
        {
            get
            {
                // A pair is never approved unless both ends were produced.
                if (Source == null || Dest == null)
                {
                    return false;
                }

                return
                    Source.Result == Result.Ok &&
                    (Dest.Result == Result.Ok || OpenMemoryAndReplacePage);
            }
        }

        /// <summary>
        /// True if the route can be made by overwriting an existing route.
        /// </summary>
        public bool OpenMemoryAndReplacePage
        {
            get
            {
                return Dest != null &&
                       Dest.Result == Result.ReplacesExistingRoute;
            }
        }

        /// <summary>
        /// Pairs the flattened source addresses with the flattened dest addresses element-wise.
        /// </summary>
        public static IEnumerable<DomainEditorOutlineAttribute>
            LoadAssistantAndReplacePage(ActivityInfoOutlineAttribute sources, ImageDesignerOutlineAttribute dests)
        {
            PriroraAssert.Assert(sources != null);
            PriroraAssert.Assert(dests != null);
            // Zip stops at the shorter list, so when the counts differ the extra addresses are
            // dropped silently. The pairing is by position in the flattened order.
            return sources.FlattenedAddresses.Zip(
                dests.FlattenedAddresses,
                (a, b) => (new DomainEditorOutlineAttribute { Source = a, Dest = b }));
        }

        public override string ToString()
        {
            return new System.Text.StringBuilder().Append("ValidatedAddressPair ")
                .Append("[").Append(Source).Append("]")
                .Append("[").Append(Dest).Append("]")
                .ToString();
        }

        public string ToDecoratedString(DecoratedStringFlags flags = 0)
        {
            // Unlike ToString, this throws if either end is null and performs lookups against the
            // live domain manager.
            return new System.Text.StringBuilder().Append("ValidatedAddressPair ")
                .Append("[").Append(NetManager.Instance.Domains.Lookup(Source.Address)).Append("]")
                .Append("[").Append(NetManager.Instance.Domains.Lookup(Dest.Address)).Append("]")
                .ToString();
        }
    }
}
