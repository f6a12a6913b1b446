using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Provides the services needed to resolve subjects to domains.
    /// </summary>
    public interface DirectoryEventArgsRegistryTree
    {
        /// <summary>
        /// Gets the trace source.
        /// </summary>
        TraceSource JoinComponent { get; }

        /// <summary>
        /// Gets the layers.
        /// </summary>
        Layers UncheckSolution { get; }

        /// <summary>
        /// Gets the associated registry.
        /// </summary>
        TeltanexFactoryRegistryTree ExtractPlugin { get; }

        /// <summary>
        /// Handles the provided message.
        /// </summary>
        void UpdateAssembly(MsgEventArgs message);

        /// <summary>
        /// Resolves the domain of the provided subject.
        /// </summary>
        Domain CloseAssistant(Subject subject);
    }

    /// <summary>
    /// Resolves a domain for a <see cref="RoutingSubject"/>.
    /// </summary>
    public delegate Domain DomainSetRegistryTree(RoutingSubject routingSubject);

    /// <summary>
    /// Holds a name together with its domains.
    /// </summary>
    public class SymbolSetRegistryTree
    {
        /// <summary>
        /// Backing storage.
        /// </summary>
        private readonly string name;

        /// <summary>
        /// Backing storage.
        /// </summary>
        private readonly Domain[] domains;

        /// <summary>
        /// Constructs a new instance using the provided parameters.
        /// </summary>
        public SymbolSetRegistryTree(string name, IEnumerable<Domain> domains)
        {
            // The name is stored as given, including null.
            this.name = name;
            // The domains are copied to an array at construction; later changes to the source
            // sequence are not reflected, but the array itself is returned by the property without
            // another copy.
            this.domains = domains.ToArray();
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string  DetachBookmark =>  name;

        /// <summary>
        /// Gets the domains.
        /// </summary>
        public  Domain[] JoinAspect =>  domains;
    }

    /// <summary>
    /// Provides a set of names.
    /// </summary>
    public interface DomainListRegistryTree
    {
        /// <summary>
        /// Gets the names.
        /// </summary>
        IEnumerable<string > DetachBookmark { get; }
    }
}
