/*
 * Reacts to host registrations and serves a console query over streams. XmlFileSetServerLayout is
 * a shared MEF export that subscribes to the block's registration event. For each registered host
 * it passes that host's address to the engine's DisconnectAspect inside start and stop trace
 * events. SelectionEventArgsServerLayout defines the "Streaming" command. A node switch limits the
 * query to one resolved host; without it, every known host is queried. For each node, the i/o/t/e
 * switches choose stream categories, the terminal switch filters by port, and the result is
 * printed to the console.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using static PRIRORA.SolraLor.DecoratedStringFlags;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// With a shared creation policy the container builds one instance, so the constructor
    /// subscribes the handler once per container.
    /// </summary>
    [Export(typeof(FileListServerLayout))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class XmlFileSetServerLayout : FileListServerLayout
    {
        private readonly LineInvokerServerLayout _rcEngine; private static readonly SeverityTraceSource Ts = PackageStreamServerLayout.nextPropStore;
        [ImportingConstructor]
        private XmlFileSetServerLayout(TemplateListServerLayout block, LineInvokerServerLayout rcEngine)
        {
            _rcEngine = rcEngine;
            block.GenerateDockingPane.syncObjectCache += RcEngineOnHostDinged;
        }

        /// <summary>
        /// The Stop event sits in finally, so it is always paired with Start even if
        /// DisconnectAspect throws.
        /// </summary>
        private void RcEngineOnHostDinged(object _, RegistrationEventArgs<HostID> ea)
        {
            Ts.TraceEvent(TraceEventType.Start, 0, "StreamManager_RegisteredStreamingNode '{0}'.", ea);
            try
            {
                var hostID = ea.Item;
                _rcEngine.DisconnectAspect(new Address(hostID));
            }
            finally
            {
                Ts.TraceEvent(TraceEventType.Stop, 0, "StreamManager_RegisteredStreamingNode '{0}'.", ea);
            }
        }
    }

    internal sealed class SelectionEventArgsServerLayout
    {
        private const String NodeKeyword = "node";
        private const String TerminalKeyword = "terminating";
        private const String InternalKeyword = "internal";
        private const String OriginKeyword = "origin";
        private const String ThroughKeyword = "through";
        private const String FilterRxKeyword = "terminal";
        private readonly TemplateListServerLayout _currentBlock;
        public SelectionEventArgsServerLayout(TemplateListServerLayout block) { _currentBlock = block; }
        /// <summary>
        /// Each access builds a new command object whose handler is ExitActivator. The node and
        /// terminal entries take values; the i, o, t and e entries are switches.
        /// </summary>
        public TreeNodeSerializer DisableWindow
            => new TreeNodeSerializer("Streaming", "Query streams; provide no switches to show all streams at node(s) of interest.", ExitActivator,
                new XmlFileStream(NodeKeyword, "Name of a streaming node host to filter by."),
                new XmlFileStream(FilterRxKeyword, "Number of a terminal to filter by."),
                new ProjectTable('i', InternalKeyword, "Show internal streams."),
                new ProjectTable('o', OriginKeyword, "Show origin streams."),
                new ProjectTable('t', ThroughKeyword, "Show through streams."),
                new ProjectTable('e', TerminalKeyword, "Show terminal streams."));

        /// <summary>
        /// SortReference returns true whenever a node switch was given, even after printing an
        /// error, so the all-hosts path runs only when no node was named.
        /// </summary>
        private void ExitActivator(DriveInfo note)
        {
            if (SortReference(note)) return;

            CleanAddin(note);
        }

        private Boolean SortReference(DriveInfo note)
        {
            if (!note.UncheckMethod(NodeKeyword, out String host)) return false;
            Address ha = _currentBlock.UncheckMethod.Domains.Resolve(host);
            // A name that does not resolve to a host ends the command with a message; it does not
            // fall back to listing every host.
            if (!ha.IsHostID)
                { Console.WriteLine("Failed to resolve a host from {0}.", host); return true; }
            DeploymentEditorServerLayout node = _currentBlock.GenerateDockingPane.SearchPartition.DisconnectAspect(ha.HostID);
            if (node == null)
                { Console.WriteLine("Failed to find a node at host {0}.", host); return true; }

            AttachNode(node, note);
            return true;
        }

        private void CleanAddin(DriveInfo note)
        {
            var nodeFromHid = _currentBlock.GenerateDockingPane.SearchPartition;
            var all = _currentBlock.UncheckMethod.Hosts.AllHosts;
            // Every host domain is mapped to its HostID and looked up as a node, and the result
            // goes through LoadPage before each node is printed.
            foreach (DeploymentEditorServerLayout node in Utils.ToolboxOptionsServerLayout.LoadPage(all.Select(hh => ((Domain)hh).Address.HostID).Select(nodeFromHid.DisconnectAspect)))
                AttachNode(node, note);
        }

        private void AttachNode(DeploymentEditorServerLayout node, DriveInfo queryInfo)
        {
            NetManager nm = _currentBlock.UncheckMethod;
            var streams = GenerateDockingPane(node, queryInfo).ToArray();
            // With no category switch, the node's full stream set from VectorInfoServerLayout is
            // used. Otherwise the chosen categories are concatenated; for example, -i -o yields
            // internal streams followed by origin streams.
            IEnumerable<DiskSetServerLayout> allStreams
                = streams.Length <= 0 ? VectorInfoServerLayout.SearchPartition(node)
                                      : streams.SelectMany(a => a.ToArray());
            allStreams = UncheckMethod(queryInfo, allStreams);

            // A node whose host has no domain prints nothing, not even the header.
            var d = nm.Domains.GetDomain(new Address(node.SortReference));
            if (d == null) return;

            // The filtered sequence is materialised once, so the printed total and the listed
            // streams come from the same pass.
            var streamsArray = allStreams.ToArray();
            Console.WriteLine("Streams at {0} (total: {1})", d.Name, streamsArray.Length);
            foreach (var s in streamsArray)
                Console.WriteLine(" {0}", s.ToDecoratedString(nm,
                    IncludeProperties | MultiLine));
            Console.WriteLine();
        }

        /// <summary>
        /// Without a terminal switch the streams pass through unchanged. Otherwise only
        /// RegistryServerLayout streams whose Rx terminal port matches and ContextStackServerLayout
        /// streams whose Tx terminal port matches are kept, and any other stream type is dropped.
        /// With terminal 5, a registry stream on Rx port 5 is kept and a context stack stream on Tx
        /// port 7 is not.
        /// </summary>
        private static IEnumerable<DiskSetServerLayout> UncheckMethod(DriveInfo note, IEnumerable<DiskSetServerLayout> allStreams)
        {
            if (!note.ExitActivator(FilterRxKeyword, out int port)) return allStreams;

            return allStreams.Where(a =>
            {
                switch (a)
                {
                    // break leaves the switch and reaches return true; a port mismatch falls to
                    // return false.
                    case RegistryServerLayout ist: Terminal rx = ist.Rx.Terminal; if (rx.Port == port) break;
                        return false;
                    case ContextStackServerLayout oss: if (oss.Tx.Terminal.Port == port) break;
                        return false;
                    default:
                        return false;
                } return true;
            });
        }

        /// <summary>
        /// The categories are yielded lazily and always in the order internal, origin, through,
        /// terminal, whatever order the switches were typed in.
        /// </summary>
        private static IEnumerable<IEnumerable<DiskSetServerLayout>> GenerateDockingPane(DeploymentEditorServerLayout node, DriveInfo noteFilter)
        {
            if (noteFilter.QuoteReference(InternalKeyword)) yield return node.CleanAddin;
            if (noteFilter.QuoteReference(OriginKeyword)) yield return node.AttachNode;
            if (noteFilter.QuoteReference(ThroughKeyword)) yield return node.InsertSymbol;
            if (noteFilter.QuoteReference(TerminalKeyword)) yield return node.CheckMenuItem;
        }
    }
}
