using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.SolraLor.Connections
{
    /// <summary>
    /// The connections registered with the network, by id, and the chains of them that lead from
    /// one host to another. Thread-safe; events are raised outside its lock.
    /// </summary>
    public sealed class ConnectionsManager
    {
        private readonly Dictionary<ConnectionID, Connection> m_connections = new Dictionary<ConnectionID, Connection>();

        private readonly DynamicPortsRegistry m_dynamicPortsRegistry = new DynamicPortsRegistry();

        public event EventHandler<RegistrationEventArgs<ConnectionID>> ConnectionRegistered;

        /// <summary>
        /// Raised for each connection about to go, while it can still be looked up.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<ConnectionID>> ConnectionToBeDeregistered;

        /// <summary>
        /// The terminals made at run time, with their protocols.
        /// </summary>
        public DynamicPortsRegistry DynamicPortsRegistry
        {
            get { return m_dynamicPortsRegistry; }
        }

        public Connection[] AllConnections
        {
            get
            {
                lock (m_connections)
                {
                    return m_connections.Values.ToArray();
                }
            }
        }

        /// <summary>
        /// The registered connection of the id, or null.
        /// </summary>
        public Connection GetConnection(ConnectionID id)
        {
            lock (m_connections)
            {
                Connection connection;
                return m_connections.TryGetValue(id, out connection) ? connection : null;
            }
        }

        /// <summary>
        /// Registers the connections; returns those refused because their id is taken.
        /// </summary>
        public List<Connection> Register(params Connection[] connections)
        {
            var rejected = new List<Connection>();
            var registered = new List<Connection>();
            lock (m_connections)
            {
                foreach (Connection connection in connections)
                {
                    if (m_connections.ContainsKey(connection.Id))
                    {
                        rejected.Add(connection);
                    }
                    else
                    {
                        m_connections.Add(connection.Id, connection);
                        registered.Add(connection);
                    }
                }
            }

            foreach (Connection connection in registered)
            {
                ConnectionRegistered?.Invoke(this, new RegistrationEventArgs<ConnectionID>(connection.Id));
            }

            return rejected;
        }

        /// <summary>
        /// Deregisters the connections of the ids; returns those that were registered.
        /// </summary>
        public Connection[] Deregister(params ConnectionID[] ids)
        {
            Connection[] going = ids.Select(GetConnection).Where(connection => connection != null).Distinct().ToArray();
            foreach (Connection connection in going)
            {
                ConnectionToBeDeregistered?.Invoke(this, new RegistrationEventArgs<ConnectionID>(connection.Id));
            }

            lock (m_connections)
            {
                foreach (Connection connection in going)
                {
                    m_connections.Remove(connection.Id);
                }
            }

            return going;
        }

        /// <summary>
        /// Every chain of at most <paramref name="maxConnections"/> registered connections that
        /// carries the signal from the first host to the second, each connection leaving from
        /// the host the one before arrived at and no host visited twice; shortest first.
        /// </summary>
        public ConnectionID[][] GetConnectionChains(HostID from, HostID to, Signals signal, int maxConnections = int.MaxValue)
        {
            ConnectionID[] usable;
            lock (m_connections)
            {
                usable = m_connections.Values.Where(connection => (connection.SupportedSignals & signal) == signal)
                    .Select(connection => connection.Id).ToArray();
            }

            var chains = new List<ConnectionID[]>();
            var chain = new List<ConnectionID>();
            var visited = new HashSet<HostID> { from };
            Extend(from, to, usable, maxConnections, chain, visited, chains);
            return chains.OrderBy(found => found.Length).ToArray();
        }

        private static void Extend(HostID at, HostID to, ConnectionID[] usable, int maxConnections,
            List<ConnectionID> chain, HashSet<HostID> visited, List<ConnectionID[]> chains)
        {
            if (chain.Count >= maxConnections)
            {
                return;
            }

            foreach (ConnectionID id in usable.Where(id => id.From.HostID == at))
            {
                HostID next = id.To.HostID;
                if (next == to)
                {
                    chains.Add(chain.Concat(new[] { id }).ToArray());
                }
                else if (visited.Add(next))
                {
                    chain.Add(id);
                    Extend(next, to, usable, maxConnections, chain, visited, chains);
                    chain.RemoveAt(chain.Count - 1);
                    visited.Remove(next);
                }
            }
        }
    }
}
