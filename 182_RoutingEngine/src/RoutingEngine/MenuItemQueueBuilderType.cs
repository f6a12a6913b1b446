using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.SolraLor.Permissions;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Sorted addresses with their results.
    /// </summary>
    internal abstract class MenuItemQueueBuilderType
    {
        /// <summary>
        /// Jagged addresses.
        /// </summary>
        private ResourceLayoutBuilderType[][] addrs;

        /// <summary>
        /// Flattened component addresses.
        /// </summary>
        private ResourceLayoutBuilderType[] flatAddrs;

        /// <summary>
        /// Initializes a new instance of the type.
        /// </summary>
        /// <param name="source"></param>
        protected MenuItemQueueBuilderType(IEnumerable<ResourceLayoutBuilderType[]> source)
        {
            // The source is enumerated exactly once here, so a lazy sequence is evaluated at
            // construction.
            this.Addresses = source.ToArray();
            // Flattening keeps only component targets, so masked or non-component results are
            // dropped and positions no longer match the jagged form.
            this.FlattenedAddresses = this.Addresses.SelectMany(x => x).Where(x => x.Address.IsComponent).ToArray();
        }

        /// <summary>
        /// All addresses in their jagged form.
        /// </summary>
        public ResourceLayoutBuilderType[][] Addresses
        {
            get { return this.addrs; }
            private set { this.addrs = value; }
        }

        /// <summary>
        /// All addresses that target a component.
        /// </summary>
        public ResourceLayoutBuilderType[] FlattenedAddresses
        {
            get { return this.flatAddrs; }
            private set { this.flatAddrs = value; }
        }
    }
}
