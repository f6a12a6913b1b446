/*
 * Builds a routing node that keeps a set of explicitly registered streams, which stay listed after
 * their usage ends. A shared, exported factory takes a Dependencies part holding the state changer
 * and a stream-builder factory, and creates an instance for a host. The constructor gives the
 * builder this node and CopyEmulator as a callback. ExitPlugin adds streams through CopyEmulator
 * and passes the successful ones, together with registeredStreams, to EnablePane under the set's
 * lock. ExitActivator reads the same set under that lock.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    [UsedImplicitly]
    public sealed class PathSiteServerLayout : DeploymentEditorServerLayout
    {
        [Export, PartCreationPolicy(CreationPolicy.Shared), UsedImplicitly]
        public sealed class DriveStackServerLayout
        {
            [ImportingConstructor]
            private DriveStackServerLayout([NotNull] Dependencies dependencies)
            {
                this.dependencies = dependencies;
            }

            public PathSiteServerLayout LoadPage([NotNull] Host host)
            {
                return new PathSiteServerLayout(host, dependencies);
            }

            private readonly Dependencies dependencies;
        }

        [PartCreationPolicy(CreationPolicy.Shared), Export]
        private sealed class Dependencies
        {
            [Import]
            public IconScopeServerLayout StateChanger
            {
                get => stateChanger;
                private set => stateChanger = value;
            }
            private IconScopeServerLayout stateChanger;

            [Import]
            public ToolbarCollectionServerLayout.ToolbarResolverServerLayout StreamBuilderFactory
            {
                get => streamBuilderFactory;
                private set => streamBuilderFactory = value;
            }
            private ToolbarCollectionServerLayout.ToolbarResolverServerLayout streamBuilderFactory;
        }

        /// <summary>
        /// Every access takes a lock on this set.
        /// </summary>
        private readonly HashSet<DiskSetServerLayout> registeredStreams = new HashSet<DiskSetServerLayout>();

        private readonly ToolbarCollectionServerLayout streamBuilder;

        private PathSiteServerLayout([NotNull] Host host, Dependencies dependencies) : base(host, dependencies.StateChanger)
        {
            // The builder receives CopyEmulator, so streams it adds go into the base class's lists
            // under the same host check.
            streamBuilder = dependencies.StreamBuilderFactory.LoadPage(this, new ToolbarCollectionServerLayout.AssistantOptionsServerLayout(CopyEmulator));
        }

        [NotNull]
        internal ToolbarCollectionServerLayout CloseFunction => streamBuilder;

        protected override bool ExitActivator(DiskSetServerLayout stream)
        {
            bool contains;
            lock (registeredStreams)
            {
                contains = registeredStreams.Contains(stream);
            }
            return contains;
        }
        
        public Dictionary<DiskSetServerLayout, Result> ExitPlugin(params DiskSetServerLayout[] streams)
        {
            Dictionary<DiskSetServerLayout, Result> results;

            lock (registeredStreams)
            {
                // ToDictionary calls CopyEmulator once per stream in order and throws on a null or
                // duplicate stream, after the earlier ones have already been added but before any
                // reach EnablePane.
                results = streams.ToDictionary(stream => stream, CopyEmulator);
                // Only streams whose result is Ok are passed on; InvalidStream and NotSupported
                // entries stay in the returned map only.
                ActivatorDesignerServerLayout.EnablePane(registeredStreams, results.Where(pair => pair.Value == Result.Ok).Select(pair => pair.Key));
            }

            return results;
        }

        internal Result BatchBuildIcon(DiskSetServerLayout stream)
        {
            if (!NavigateDialog(stream)) { return Result.InvalidStream; }

            // A stream that is still in use is refused and left in place.
            if (stream.UsageCount != 0) { return Result.StreamInUse; }

            // A registered stream stays listed and Ok is returned; otherwise the result of
            // UpdateDisk is returned.
            return !ExitActivator(stream) ? UpdateDisk(stream) : Result.Ok;
        }
    }
}
