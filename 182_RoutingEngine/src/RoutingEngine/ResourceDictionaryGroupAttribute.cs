/*
 * Configures an externally streamed signal by trying candidate connection chains in nominated
 * order until one builds end to end. Each chain is walked one connection at a time. The first
 * connection yields an origin stream, each connection with a successor yields a through stream,
 * and the last yields a terminal stream, all published onto the view path. A failed step leaves
 * its Result in State and calls AddSelection on the view path before the next chain is tried.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    internal sealed class ResourceDictionaryGroupAttribute : FormServiceGroupAttribute
    {
        public ResourceDictionaryGroupAttribute(IStreamingContext context, Path path)
            :
                base(context, path)
        {
            this.UpdateBitmap();
        }

        protected override bool ShowTreeNode()
        {
            // Both usings dispose when the loop returns or ends, and disposing the nominator also
            // disposes its candidate chains.
            using (var context =
                    new PaneEditorGroupAttribute(this.ShowAssembly, this.OrderDialog))
            using (var nominator =
                    new EmulatorContextGroupAttribute(context))
                foreach (DirectoryGroupAttribute chain in
                    nominator.FreeClientAndAttachConnection.Where(this.TryChain))
                {
                    this.ShowAssembly.Trace.TraceEvent(TraceEventType.Verbose, 0,
                        "ExternallyStreamedSignal.ConfigureStreaming: succeeded on {0}.", chain);
                    return true;
                }

            this.ShowAssembly.Trace.TraceEvent(TraceEventType.Warning, 0,
                "ExternallyStreamedSignal.ConfigureStreaming: failed to find any valid chain of connections.");
            return false;
        }

        private bool TryChain(DirectoryGroupAttribute chain)
        {
            var connections = chain.AddStreamAndAttachConnection;
            // An empty chain sets NoPath and fails before anything is published.
            if (connections.Length == 0)
            {
                this.State = Result.NoPath;
                return false;
            }

            var completed = false;
            try
            {
                for (int index = 0; index < connections.Length; index++)
                {
                    var current = connections[index];
                    int nextIndex = index + 1;
                    // Only the last connection has a null next. A single connection runs TryOrigin
                    // with null next and then TryTerminal on that same connection. Three
                    // connections run origin and through for the first, through for the second and
                    // terminal for the third.
                    var next = connections.Length > nextIndex ? connections[nextIndex] : null;
                    if (index == 0 && !this.TryOrigin(current, next)) return false;
                    if (!(next is null))
                    {
                        if (this.TryThrough(current, next))
                            continue;
                        return false;
                    }

                    if (!this.TryTerminal(current))
                        return false;
                }

                completed = true;
            }
            finally
            {
                // An early return or an exception leaves completed false, so AddSelection runs on
                // the view path.
                if (!completed) this.ViewPath.AddSelection();
            }

            // Success also requires State to be Ok after the last step.
            return this.State == Result.Ok;
        }

        private bool TryOrigin(Connection current, Connection next)
        {
            using (var builder = new LineTypeGroupAttribute(this.ShowAssembly, this.OrderDialog))
            {
                var stream = builder.FindTextFileAndAttachConnection(current, next);
                if (stream == null)
                {
                    // State takes the builder's Result, so the caller can see which failure
                    // occurred.
                    this.State = builder.Result;
                    return false;
                }

                this.ViewPath.PublishGroup(stream);
            }

            this.State = Result.Ok;
            return true;
        }

        private bool TryThrough(Connection current, Connection next)
        {
            var origin = this.ViewPath.DeployControl as OriginStream;

            // When the origin stream already carries a through stream to feed, that stream is
            // published instead of a new one being built.
            if (origin?.StreamToFeed is ThroughStream fed)
            {
                this.ViewPath.PublishGroup(fed);
                this.State = Result.Ok;
                return true;
            }

            using (IconEditorGroupAttribute
                builder = new IconEditorGroupAttribute(this.ShowAssembly, this.OrderDialog, this.ViewPath))
            {
                var stream = builder.ConnectOptionsAndAttachConnection(current, next);
                if (stream == null)
                {
                    this.State = builder.Result;
                    return false;
                }

                this.ViewPath.PublishGroup(stream);
            }

            this.State = Result.Ok;
            return true;
        }

        private bool TryTerminal(Connection current)
        {
            using (
                WindowFactoryGroupAttribute
                    builder = new WindowFactoryGroupAttribute(this.ShowAssembly, this.OrderDialog, this.ViewPath))
            {
                var stream = builder.UnregisterDatabaseAndAttachConnection(current);
                if (stream == null)
                {
                    this.State = builder.Result;
                    return false;
                }

                this.ViewPath.PublishGroup(stream);
            }

            this.State = Result.Ok;
            return true;
        }
    }
}
