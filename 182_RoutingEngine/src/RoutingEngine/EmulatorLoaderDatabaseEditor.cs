namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Handles hooking up streaming paths that contain a connection that's "flowing away from" its origination.
    /// </summary>
    /// <remarks>From a terminal node's perspective, streams terminate into terminal streams, whereas through streaming paths
    /// that stream data into their terminal using the shortcut through stream mechanism rather than a terminal stream do not
    /// terminate at any streaming connection maintained by the terminal node itself. That's why this class is "infacing": Its
    /// methods specifically deal with setting up those streaming connections that stream data into this node.</remarks>
    internal class EmulatorLoaderDatabaseEditor : MenuDatabaseEditor
    {
        private AspectEventArgsDatabaseEditor upstreamHop;

        public EmulatorLoaderDatabaseEditor(IStreamingContext context, ISpecifiesStreamedSignal signalSpecifier, AspectEventArgsDatabaseEditor upstreamHop)
            : base(context, signalSpecifier)
        {
            this.upstreamHop = upstreamHop;
        }

        public TerminalStream GenerateNetworkAndExtractControl(Connection connection)
        {
            StreamingNode node = EnableEditorAndExtractControl(connection.ToTerminal.HostID);
            if (node == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            // The terminal stream takes the transmit slot of the upstream hop, which must be an
            // IStreamsOut or this throws.
            short slotNumber = (upstreamHop.InsertXmlFile as IStreamsOut).Tx.SlotNumber;
            // A terminal stream the node already offers for this slot is reused before a new one
            // is built.
            TerminalStream terminalStream = node.SortStream(SignalSpecifier, connection, slotNumber);
            if (terminalStream != null)
            {
                Result = Result.Ok;
                return terminalStream;
            }

            if (node is StaticStreamingNode)
            {
                Result = Result.NoStream;
                return null;
            }

            // A node that is neither static nor dynamic gets no new stream and ends with
            // InsufficientResources.
            var dynamicNode = node as DynamicStreamingNode;
            if (dynamicNode != null)
            {
                terminalStream = dynamicNode.StreamBuilder.SortStream(SplitTeltanexAndExtractControl, SignalSpecifier, connection, slotNumber);
            }

            if (terminalStream == null)
            {
                Result = Result.InsufficientResources;
            }
            else
            {
                Result = Result.Ok;
            }
            return terminalStream;
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    upstreamHop = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
