/*
 * Groups the engine connections by redundancy rank, at most one per rank, and records which rank
 * is active. Sends go to every connection, each applying its own connected and published checks,
 * and message handlers are registered on all of them alike. The active-connection queries compare
 * against the connection for the active rank.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// This class allows us to keep track of more than one AudioEngine Connection object at the same time, e.g. for
    /// use with redundant Ethernet connections to an OCP.
    /// </summary>
    public class DspConnections : ISendsToConnections
    {
        /// <summary>
        /// Keyed by each connection's DspRedundancyRank; ToDictionary throws ArgumentException if
        /// two connections share a rank.
        /// </summary>
        private readonly Dictionary<RedundancyRank, Connection> _connections;
        /// <summary>
        /// Holds the enum's default value until SetActiveRedundancyRank succeeds.
        /// </summary>
        private RedundancyRank _activeRedundancyRank;

        public DspConnections(Connection dspConnection) : this(new[] { dspConnection })
        {
        }

        public DspConnections(Connection mainDspConnection, Connection backupDspConnection) :
            this(new[] { mainDspConnection, backupDspConnection })
        {
        }

        private DspConnections(IEnumerable<Connection> connections)
        {
            _connections = connections.ToDictionary(c => c.DspRedundancyRank);
        }

        public Connection ActiveConnection
        {
            // Throws KeyNotFoundException if no connection has the active rank.
            get { return _connections[_activeRedundancyRank]; }
        }

        public IEnumerable<Connection> Connections
        {
            get { return _connections.Values; }
        }

        public IEnumerable<RedundancyRank> RedundancyRanksWithConnections
        {
            get { return _connections.Keys; }
        }

        public Connection SoleConnection
        {
            // Null when there are two connections.
            get { return _connections.Count == 1 ? _connections.Values.First() : null; }
        }

        public void SendMessage(TxMessage txMessage, bool overridePublished = false)
        {
            foreach (Connection redundantConnection in _connections.Values)
            {
                redundantConnection.SendMessage(txMessage, overridePublished);
            }
        }

        /// <summary>
        /// Registers the handler for this code on every connection; each connection takes one
        /// handler per code, so registering the same code twice throws.
        /// </summary>
        internal void ShowBitmap(int msgId, Connection.ActivatorManager callback)
        {
            foreach (Connection conn in Connections)
            {
                conn.AddActivator(msgId, callback);
            }
        }

        public Connection GetConnection(RedundancyRank redundancyRank)
        {
            Connection result;
            _connections.TryGetValue(redundancyRank, out result);
            return result;
        }

        public bool ConnectionIsActiveConnection(Connection connection)
        {
            return connection == ActiveConnection;
        }

        public bool MessageSourceIsActiveConnection(IRxMessageSource messageSource)
        {
            // Reference comparison with the connection for the active rank.
            return messageSource == ActiveConnection;
        }

        /// <summary>
        /// Leaves the active rank unchanged and returns false when no connection has that rank.
        /// </summary>
        internal bool SetActiveRedundancyRank(RedundancyRank redundanceRank)
        {
            bool result = false;
            Connection found;
            if (_connections.TryGetValue(redundanceRank, out found)) {
                _activeRedundancyRank = redundanceRank;
                result = true;
            }
            return result;
        }
    }
}
