/*
 * Keeps the ordered list of streams set up for one route and raises or lowers their usage counts
 * on the nodes that own them. Each node is found in the owner's node tree by the stream's NodeID.
 * Activation raises every count and rolls back on the first failure, then requires every stream to
 * be active and the path to accept the list. Dissociation lowers the counts and clears the path;
 * deallocation lets directory nodes release each stream and then empties the list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine {
    /// <summary>
    /// Manages a list of streams for an <see cref="TeltanexAttributePaneSite"/>.
    /// </summary>
    /// <seealso cref="Stream"/>
    /// <seealso cref="Route"/>
    internal sealed class MemoryTablePaneSite {
        /// <summary>
        /// The owner supplies the trace source, the node tree used to find each stream's node, and
        /// the lookup used to format path text.
        /// </summary>
        private readonly TeltanexAttributePaneSite childHandler;
        /// <summary>
        /// Streams are kept in the order they were stored, and AttachAssistant depends on that
        /// order because it reads the last entry.
        /// </summary>
        private readonly List<Stream> sessionPosition = new List<Stream>();

        /// <summary>
        /// Create a new <see cref="MemoryTablePaneSite"/> for the specified <paramref name="childHandler"/>.
        /// </summary>
        public MemoryTablePaneSite(TeltanexAttributePaneSite childHandler) {
            this.childHandler = childHandler;
            }

        /// <summary>
        /// Determine if the manager has any streams.
        /// </summary>
        public bool OrderDisk {
            get {
                return sessionPosition.Count > 0;
                }
            }

        /// <summary>
        /// Register the <paramref name="childHandler"/> with the manager.
        /// </summary>
        /// <exception cref="ArgumentException">The stream is already registered.</exception>
        public void RebuildStore(Stream childHandler) {
            // A duplicate is refused with ArgumentException, so each stream appears in the list at
            // most once.
            if (sessionPosition.Contains(childHandler)) {
                throw new ArgumentException("Stream has already been stored", "stream");
                }

            sessionPosition.Add(childHandler);
            }

        /// <summary>
        /// Determine the last stream's host port.
        /// </summary>
        /// <exception cref="InvalidOperationException">The manager has no streams, or the last does not support TX.</exception>
        public short AttachAssistant() {
            if (sessionPosition.Count == 0) {
                throw new InvalidOperationException("No streams have been stored");
                }

            // Only a StoreAttributePaneSite carries a TxSlot, so any other stream in the last
            // position throws.
            var lastStream = sessionPosition[sessionPosition.Count - 1] as StoreAttributePaneSite;
            if (lastStream == null) {
                throw new InvalidOperationException("Last stream does not support TX");
                }

            return lastStream.TxSlot;
            }

        /// <summary>
        /// Activate all streams in the manager.
        /// </summary>
        public bool DisconnectServer(PRIRORA.RoutingEngine.Route.PackageFactoryPaneSite childHandler) {
            // If raising the usage counts fails, DisableNode has already lowered the counts it
            // raised.
            if (!DisableNode()) {
                return false;
                }

            // An inactive stream makes activation fail. The counts raised above are dropped again
            // in that case.
            if (sessionPosition.Any(FindDockingPane)) {
                ChangeMethod();
                return false;
                }

            // The path receives the whole list; if it refuses, the counts are lowered again before
            // false is returned.
            if (childHandler.DisposeView(sessionPosition)) {
                return true;
                }

            ChangeMethod();
            return false;
            }

        /// <summary>
        /// Dissociate all streams in the manager from their path.
        /// </summary>
        public void AttachContext(PRIRORA.RoutingEngine.Route.PackageFactoryPaneSite childHandler) {
            // pathText is passed by ref to all three formatting calls, so one variable serves the
            // start, error and stop traces.
            String pathText = null;
            if (this.childHandler.dataMap.Switch.ShouldTrace(TraceEventType.Start)) {
                this.childHandler.dataMap.TraceEvent(TraceEventType.Start, 0, "DisassociateStreamsFromPath({0})",
                    SelectionLoaderPaneSite.LoadMenuItem(this.childHandler.SelectAction, childHandler, ref pathText));
                }
            try {
                // Counts are lowered before the path is cleared. A failure to clear is only
                // traced, and the list is kept.
                ChangeMethod();
                if (!childHandler.OpenContext()) {
                    this.childHandler.dataMap.TraceEvent(TraceEventType.Error, 0, 
                        "DisassociateStreamsFromPath({0}) path failed to clear streams", 
                        SelectionLoaderPaneSite.LoadMenuItem(this.childHandler.SelectAction, childHandler, ref pathText));
                    }
                }
            finally {
                // The stop trace sits in finally, so it is written even when lowering the counts
                // or clearing the path throws.
                if (this.childHandler.dataMap.Switch.ShouldTrace(TraceEventType.Stop)) {
                    this.childHandler.dataMap.TraceEvent(TraceEventType.Stop, 0, "DisassociateStreamsFromPath({0})",
                        SelectionLoaderPaneSite.LoadMenuItem(this.childHandler.SelectAction, childHandler, ref pathText));
                    }
                }
            }

        /// <summary>
        /// Deallocate all streams in the manager from their nodes.
        /// </summary>
        public void CloseConfig() {
            foreach (var stream in sessionPosition) {
                var node = childHandler.NavigateNode.SearchServer.RebuildStore(stream.NodeID);
                // Only directory nodes release streams; streams on other node types are skipped. A
                // urlList result is accepted the same as success.
                if (node is DirectoryTypePaneSite) {
                    var result = (node as DirectoryTypePaneSite).SearchPath(stream);
                    if ((result != SymbolFactoryPaneSite.currentOptions) && (result != SymbolFactoryPaneSite.urlList)) {
                        childHandler.dataMap.TraceEvent(TraceEventType.Error, 0, 
                            "Deconfigure: failed to deallocate \"{0}\": {1}", stream, result);
                        }
                    }
                }
            // The list is emptied whatever the results were, so a failed deallocation is logged
            // and not retried.
            sessionPosition.Clear();
            }

        bool DisableNode() {
            var evaluations = from stream in sessionPosition
                              select CleanTextFile(stream);
            // TakeWhile over the lazy query stops at the first failed increment, so later streams
            // are never raised. With four streams and a failure on the third, results holds two,
            // those two are lowered again and false is returned. An empty list gives 0 == 0, which
            // returns true.
            var results = evaluations.TakeWhile(UnregisterProcess).ToArray();

            bool allTrue = (results.Length == sessionPosition.Count);
            if (allTrue == true) return true;

            foreach (var result in results) {
                result.node.DisableNode(result.stream);
                }

            return false;
            }

        void ChangeMethod() {
            foreach (var stream in sessionPosition) {
                var node = childHandler.NavigateNode.SearchServer.RebuildStore(stream.NodeID);
                if (node != null) {
                    // The decrement result is traced at Verbose only and never stops the loop.
                    var result = node.DisableNode(stream);
                    childHandler.dataMap.TraceEvent(TraceEventType.Verbose, 0, 
                        "DecrementUsageOfStreams: decrement usage of \"{0}\": {1}", stream, result);
                    }
                }
            }

        static bool FindDockingPane(Stream childHandler) {
            return childHandler.Active == false;
            }

        SymbolContextPaneSite<SymbolFactoryPaneSite, Stream, XmlFileTablePaneSite> CleanTextFile(Stream childHandler) {
            // A stream whose node cannot be found gets parentWindow as its result, and no count is
            // raised for it.
            var node = this.childHandler.NavigateNode.SearchServer.RebuildStore(childHandler.NodeID);
            SymbolFactoryPaneSite result;
            if (node == null) {
                result = SymbolFactoryPaneSite.parentWindow;
                }
            else {
                if ((result = node.CloseConfig(childHandler)) != SymbolFactoryPaneSite.currentOptions) {
                    this.childHandler.dataMap.TraceEvent(TraceEventType.Error, 0, 
                        "IncrementUsageOfStreams: increment usage of \"{0}\": {1}", childHandler, result);
                    }
                }

            // Result, stream and node are kept together, so DisableNode can lower the count on the
            // same node that raised it.
            return new SymbolContextPaneSite<SymbolFactoryPaneSite, Stream, XmlFileTablePaneSite>(result, childHandler, node);
            }

        static bool UnregisterProcess(SymbolContextPaneSite<SymbolFactoryPaneSite, Stream, XmlFileTablePaneSite> childHandler) {
            return childHandler.result == SymbolFactoryPaneSite.currentOptions;
            }
        }
    }
