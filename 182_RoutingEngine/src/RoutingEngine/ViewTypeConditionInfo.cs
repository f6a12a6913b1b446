/*
 * Models a chain of connections by their IDs and caches the hosts the chain visits. For a
 * three-host chain it also caches the middle node, if that node is dynamic. Connections, online
 * state and node availability are resolved through the streaming context each time they are read.
 */
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine
{
    internal sealed class ViewTypeConditionInfo : EphemeralObject // ViewTypeConditionInfo is an internal model for the bookkeeping of a chain of established connections.
    {
        public ViewTypeConditionInfo(IStreamingContext context, ConnectionID[] connectionIds)
        {
            this.context = context;
            this.connectionIds = connectionIds;
            hostIds = connectionIds.VisitedHosts().ToArray();
            // Only a chain that visits exactly three hosts gets a through node; for example, A→B,
            // B→C gives B. Other lengths, or a middle node that is not dynamic, leave it null.
            if(hostIds.Length == 3)
            {
                DynamicThroughNode = context.Nodes.Get(hostIds[1]) as DynamicStreamingNode;
            }
        }

        public ConnectionID[] ConnectionIds {
            get { return connectionIds; }
        }

        /// <summary>
        /// Builds a new array on each read by resolving every ID against the net manager's current
        /// connection list.
        /// </summary>
        public Connection[] Connections {
            get
            {
                var list = context.NetManager.Connections;
                return connectionIds.Select(list.GetConnection).ToArray();
            }
        }

        /// <summary>
        /// An empty ID array makes Origin and Destination throw IndexOutOfRangeException.
        /// </summary>
        public Terminal Origin {
            get { return connectionIds[0].From; }
        }

        public Terminal Destination {
            get { return connectionIds[connectionIds.Length - 1].To; }
        }

        public bool AllAreOnline {
            get { return Connections.AllAreOnline(context.Trace); }
        }

        /// <summary>
        /// True only when every visited host, including the origin and destination, resolves to a
        /// node.
        /// </summary>
        public bool AllNodesKnown {
            get
            {
                var nodes = context.Nodes;
                return hostIds.Select(nodes.Get).All(node => node != null);
            }
        }

        public DynamicStreamingNode DynamicThroughNode { get; private set; }

        public override string ToString()
        {
            return connectionIds.Select(Decorate).AsString(false, false, ", ");
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if(disposing)
                {
                    DynamicThroughNode = null;
                    context = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        string Decorate(ConnectionID connectionId)
        {
            return connectionId.ToDecoratedString(context.NetManager, DecoratedStringFlags.Upper);
        }

        readonly ConnectionID[] connectionIds;
        readonly HostID[] hostIds;

        IStreamingContext context;
    }
}
