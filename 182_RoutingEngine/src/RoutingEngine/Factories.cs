using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Class for resolving the configuration objects for connections.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class ResourceManagerServerLayout
    {
        private readonly CommunicationsProtocolRegistry m_protocols;
        private readonly BookmarkProviderServerLayout m_configFactories;

        [ImportingConstructor]
        private ResourceManagerServerLayout(

            [Import]
            CommunicationsProtocolRegistry protocols,

            [Import]
            BookmarkProviderServerLayout configFactories)
        {
            m_protocols = protocols;
            m_configFactories = configFactories;
        }

        public CommunicationsProtocol SearchPartition(Connection connection)
        {
            // The protocol is looked up by the title of the connection's classification.
            var protocol = m_protocols.GetProtocol(connection.Classification.Title);

            if (protocol == null)
            {
                throw new ArgumentException(
                    "Connection is of a classification for which there is no known protocol.", "connection");
            }
            return protocol;
        }

        /// <summary>
        /// Applies the configuration required to establish the connection of the specified node.
        /// </summary>
        /// <param name="node">The node whose connection to establish.</param>
        /// <param name="address">The address to establish it with.</param>
        /// <returns>true if the configuration was applied; otherwise false.</returns>
        public bool DeployIcon(TreeNodeHelperServerLayout node, Address address)
        {
            var protocol = SearchPartition(node.DisconnectAspect);
            var factory = m_configFactories.DeployIcon(protocol);
            // A protocol with no registered factory yields false rather than an exception; an
            // unknown protocol still throws from SearchPartition.
            return factory != null && factory.GenerateDockingPane(node, address);
        }

        /// <summary>
        /// Applies the configuration required to close the connection of the specified node.
        /// </summary>
        /// <param name="node">The node whose connection to close.</param>
        /// <param name="context">The context to close it with.</param>
        /// <param name="connection">The connection to close.</param>
        /// <returns>true if the configuration was applied; otherwise false.</returns>
        public bool PrintStub(TreeNodeHelperServerLayout node, ContextStackServerLayout context, Connection connection)
        {
            var protocol = SearchPartition(node.DisconnectAspect);
            var factory = m_configFactories.DeployIcon(protocol);
            // The connection argument plays no part; only the node's own connection picks the
            // protocol.
            return factory != null && factory.DisableWindow(node, context);
        }
    }

    /// <summary>
    /// Finds config factories.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class BookmarkProviderServerLayout
    {
        private readonly Dictionary<CommunicationsProtocol, ActivatorCollectionServerLayout> m_configFactories
            = new Dictionary<CommunicationsProtocol, ActivatorCollectionServerLayout>();

        private readonly System.Threading.ReaderWriterLockSlim m_syncLock
            = new System.Threading.ReaderWriterLockSlim();

        [ImportingConstructor]
        private BookmarkProviderServerLayout([ImportMany] IEnumerable<ActivatorCollectionServerLayout> factories)
        {
            foreach (var allocator in factories)
            {
                SearchPartition(allocator);
            }
        }

        public void SearchPartition(ActivatorCollectionServerLayout factory)
        {
            var protocol = factory.UncheckMethod;

            m_syncLock.EnterWriteLock();
            try
            {
                // Each protocol may have only one factory, so a duplicate import fails while the
                // object is being constructed.
                if (m_configFactories.ContainsKey(protocol))
                {
                    throw new InvalidOperationException(
                        "An allocator is already registered for protocol " +
                        "\"" + protocol + "\"");
                }

                m_configFactories[protocol] = factory;
            }
            finally
            {
                m_syncLock.ExitWriteLock();
            }
        }

        public ActivatorCollectionServerLayout DeployIcon(CommunicationsProtocol protocol)
        {
            ActivatorCollectionServerLayout factory;

            m_syncLock.EnterReadLock();
            try
            {
                // Returns null when no factory is registered for the protocol.
                return m_configFactories.TryGetValue(protocol, out factory) ? factory : null;
            }
            finally
            {
                m_syncLock.ExitReadLock();
            }
        }
    }
}
