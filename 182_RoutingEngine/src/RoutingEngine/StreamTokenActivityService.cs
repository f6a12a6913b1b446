/*
 * Pairs a source validation result with a destination result and decides whether the pair can be
 * routed. UpdateNodeAndClonePane matches the flattened component entries of both sides by
 * position. UpdateTreeNodeAndClonePane accepts a pair when the source is Ok and the destination is
 * either Ok or ReplacesExistingRoute. RemovePluginAndClonePane marks pairs in the second case. The
 * pair can be rendered plainly or with looked-up domains.
 */
namespace PRIRORA.RoutingEngine
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.UtilsLib;
    
    
    internal class StreamTokenActivityService : INetDecoratable
    {
        
        private NetworkResolverActivityService source;

        private NetworkResolverActivityService dest;

        public StreamTokenActivityService()
        {
        }
        
        public NetworkResolverActivityService Source
        {
            get
            {
                return this.source;
            }
            private set
            {
                this.source = value;
            }
        }
        
        public NetworkResolverActivityService Dest
        {
            get
            {
                return this.dest;
            }
            private set
            {
                this.dest = value;
            }
        }
        
        public bool UpdateTreeNodeAndClonePane
        {
            get
            {
                // A pair missing either side is never routable.
                if (((this.Source == null) 
                            || (this.Dest == null)))
                {
                    return false;
                }
                return ((this.Source.Result == Result.Ok) && 
                    ((this.Dest.Result == Result.Ok) || 
                        this.RemovePluginAndClonePane));
            }
        }
        
        public bool RemovePluginAndClonePane
        {
            get
            {
                // This is true only when the destination's validation reported that the route
                // would replace an existing one.
                return ((this.Dest != null) && 
                    (this.Dest.Result == Result.ReplacesExistingRoute));
            }
        }
        
        public static IEnumerable<StreamTokenActivityService> UpdateNodeAndClonePane(PluginProviderActivityService sources, VectorDesignerActivityService destinations)
        {
            PriroraAssert.Assert((sources != null));
            PriroraAssert.Assert((destinations != null));
            // Zip pairs entries by position and stops at the shorter side. Three sources and two
            // destinations give two pairs, and the third source is dropped. The sequence is lazy,
            // so pairs are built as it is enumerated.
            return Enumerable.Zip(sources.FlattenedAddresses, destinations.FlattenedAddresses, (sourceResult, destResult) => new StreamTokenActivityService {
                        Source = sourceResult,
                        Dest = destResult});
        }
        
        public override string ToString()
        {
            return new StringBuilder().Append("ValidatedAddressPair ").Append("[").Append(this.Source).Append("]").Append("[").Append(this.Dest).Append("]").ToString();
        }
        
        public string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            // Unlike ToString, this looks up the domains behind both addresses through the given
            // NetManager instead of printing the raw entries.
            return new StringBuilder().Append("ValidatedAddressPair ").Append("[").Append(netManager.Domains.Lookup(this.Source.Address)).Append("]").Append("[").Append(netManager.Domains.Lookup(this.Dest.Address)).Append("]").ToString();
        }
    }
}
