/*
 * Shared base for the DSP routables commands, holding the registry, the argument-name constants
 * and one factory per direction, built from the registry's Sources and Dests. GetSourceSegments
 * and GetDestSegments walk the nested domains under an address for one IoStyle and keep only
 * component addresses. They map each through the matching factory's ShowNetwork, then apply
 * WhereNotNull and Distinct.
 */
namespace DspIO
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.DspIO;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.UtilsLib;

    using static PRIRORA.NetworkTypes.RoutingAssignerArgs;

    internal abstract class DspRoutablesCommandBase
    {
        /// <summary>
        /// Argument names shared with derived commands, which register and read arguments under
        /// these exact strings.
        /// </summary>
        public const string domainName = "domainName";
        public const string sources = "sources";
        public const string dests = "dests";

        private readonly DspIoRegistry registry;
        private readonly PageSerializerOutlineAttribute<IDspSource>.PartitionTableOutlineAttribute sourceFactory;
        private readonly PageSerializerOutlineAttribute<IDspDest>.PartitionTableOutlineAttribute destFactory;

        protected DspRoutablesCommandBase( DspIoRegistry registry )
        {
            this.registry = registry;
            // Reads the DspIoRegistry property, so the registry field must be assigned first;
            // swapping these lines would pass null registries.
            this.sourceFactory = new PageSerializerOutlineAttribute<IDspSource>.PartitionTableOutlineAttribute( this.DspIoRegistry.Sources );
            this.destFactory = new PageSerializerOutlineAttribute<IDspDest>.PartitionTableOutlineAttribute( this.DspIoRegistry.Dests );
        }

        public DspIoRegistry DspIoRegistry => this.registry;

        public DomainsManager DomainsManager => this.DspIoRegistry.DomainsManager;

        public PageSerializerOutlineAttribute<IDspSource>.PartitionTableOutlineAttribute NamedSourceFactory => this.sourceFactory;

        public PageSerializerOutlineAttribute<IDspDest>.PartitionTableOutlineAttribute NamedDestFactory => this.destFactory;

        public IEnumerable<PageSerializerOutlineAttribute<IDspSource>> GetSourceSegments( Address address )
        {
            PriroraAssert.Assert( !address.IsFullyMasked, "!address.IsFullyMasked" );

            // The assertion and the GetNestedDomains call run at once, but the filter, the
            // ShowNetwork calls and Distinct run only when the caller enumerates. Distinct uses
            // the element type's default equality, so two domains that yield equal results appear
            // once.
            return
            (
                from d in this.DomainsManager.GetNestedDomains( address, IoStyle.Source )
                where d.Address.IsComponent
                select this.NamedSourceFactory.ShowNetwork( d )
            )
            .WhereNotNull()
            .Distinct();
        }

        public IEnumerable<PageSerializerOutlineAttribute<IDspDest>> GetDestSegments( Address address )
        {
            PriroraAssert.Assert( !address.IsFullyMasked, "!address.IsFullyMasked" );

            return
            (
                from d in this.DomainsManager.GetNestedDomains( address, IoStyle.Dest )
                where d.Address.IsComponent
                select this.NamedDestFactory.ShowNetwork( d )
            )
            .WhereNotNull()
            .Distinct();
        }
    }
}
