using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.UtilsLib;

using Host = PRIRORA.SolraLor.Domains.Host;
using Result = PRIRORA.RoutingEngine.Result;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// A domain whose streams are added explicitly and which provides a sink for stream state change requests.
    /// </summary>
    public sealed class ToolbarStackRegistryTree : TemplateSetRegistryTree
    {
        private readonly TeltanexLoaderRegistryTree teltanexLoaderRegistryTree;
        /// <summary>
        /// Holds the explicitly added streams, which are kept when unused. Every access to it locks
        /// on the set itself.
        /// </summary>
        private readonly HashSet<DeviceStreamRegistryTree> streams;

        private ToolbarStackRegistryTree(Host DataStorage, WindowSettingsRegistryTree WindowSettingsRegistryTree)
            : base(DataStorage, WindowSettingsRegistryTree.StateChanger)
        {
            var builder = WindowSettingsRegistryTree.StreamBuilderFactory;
            streams = new HashSet<DeviceStreamRegistryTree>();

            // The builder gets ProcessNetwork as a callback so the sink can register the streams
            // it creates, but those streams are not added to the explicit set and so are dropped
            // when unused.
            teltanexLoaderRegistryTree = builder.TestStream(this, new TeltanexLoaderRegistryTree.StreamDesignerRegistryTree(ProcessNetwork));
        }

        /// <summary>
        /// Sink used to send state change requests for streams in this domain.
        /// </summary>
        internal TeltanexLoaderRegistryTree ListMemory
        {
            get { return teltanexLoaderRegistryTree; }
        }

        /// <summary>
        /// Checks whether the specified stream was added explicitly to this domain.
        /// </summary>
        /// <param name="DeviceStreamRegistryTree">The stream to check.</param>
        /// <returns>True if the stream was added explicitly, false otherwise.</returns>
        protected override bool LoadWindow(DeviceStreamRegistryTree DeviceStreamRegistryTree)
        {
            // The lock keeps this check consistent with SplitStub, which fills the set under the
            // same lock.
            lock (streams)
                return streams.Contains(DeviceStreamRegistryTree);
        }

        /// <summary>
        /// Add/update streams.
        /// </summary>
        /// <param name="DeviceStreamRegistryTrees">The list of streams to add/update.</param>
        /// <returns>The result of the add/update operation.</returns>
        public Dictionary<DeviceStreamRegistryTree, Result> SplitStub(params DeviceStreamRegistryTree[] DeviceStreamRegistryTrees)
        {
            lock (streams)
            {
                // ToDictionary throws on a duplicate or a null stream in the argument list, and
                // streams processed before the throw are already added to the domain.
                var retval = DeviceStreamRegistryTrees.ToDictionary(stream => stream, ProcessNetwork);
                // Only streams that were added successfully are marked explicit; rejected ones are
                // kept out of the set.
                streams.ConnectWindow(retval.Where(pair => pair.Value == Result.Ok).Select(pair => pair.Key));
                return retval;
            }
        }

        /// <summary>
        /// Removes the specified stream from this domain unless it was added explicitly.
        /// If the stream is found, but is in use, an error is returned.
        /// If the stream does not belong to the domain, it does nothing and returns an error.
        /// <seealso cref="Result"/>
        /// </summary>
        /// <param name="DeviceStreamRegistryTree">The stream to remove.</param>
        /// <returns>The result of removing the stream.</returns>
        internal Result DeleteToolbox(DeviceStreamRegistryTree DeviceStreamRegistryTree)
        {
            if (!DisposeDirectory(DeviceStreamRegistryTree))
                return Result.InvalidStream;

            // A stream that is still in use is never removed; the caller has to release it first.
            if (DeviceStreamRegistryTree.UsageCount != 0)
                return Result.StreamInUse;

            // An explicitly added stream is kept and Ok is still returned, so Ok does not mean the
            // stream was removed.
            return !LoadWindow(DeviceStreamRegistryTree) ? QuoteDisk(DeviceStreamRegistryTree) : Result.Ok;
        }

        #region application Factory Parts

        /// <summary>
        /// Provides the factories used by this domain.
        /// </summary>
        [PartCreationPolicy(CreationPolicy.Shared)]
        [Export]
        private sealed class WindowSettingsRegistryTree
        {
            /// <summary>
            /// The factory used to change the state of streams.
            /// </summary>
            [Import]
            public QueueConverterRegistryTree StateChanger { get; private set; }
            /// <summary>
            /// The StreamBuilderFactory used to instantiate streams.
            /// </summary>
            [Import]
            public TeltanexLoaderRegistryTree.BuilderDesignerRegistryTree StreamBuilderFactory { get; private set; }
        }

        /// <summary>
        /// Part used to create domains of this type.
        /// </summary>
        [Export]
        [PartCreationPolicy(CreationPolicy.Shared)]
        public sealed class BookmarkHelperRegistryTree
        {
            /// <summary>
            /// The settings part is shared, so all domains built by this part use the same
            /// factories.
            /// </summary>
            private readonly WindowSettingsRegistryTree WindowSettingsRegistryTree;

            [ImportingConstructor]
            private BookmarkHelperRegistryTree(WindowSettingsRegistryTree WindowSettingsRegistryTree)
            {
                this.WindowSettingsRegistryTree = WindowSettingsRegistryTree;
            }

            /// <summary>
            /// Create a new domain for the specified host.  <see cref="TeltanexLoaderRegistryTree"/> is created for use as a state
            /// change sink for streams in this domain.
            /// </summary>
            /// <param name="DataStorage">The host to associate with the new domain.</param>
            /// <returns>The new domain.</returns>
            public ToolbarStackRegistryTree TestStream(Host DataStorage)
            {
                return new ToolbarStackRegistryTree(DataStorage, this.WindowSettingsRegistryTree);
            }
        }

        #endregion
    }
}
