/*
 * Configures streaming of a signal across a chain of connections by trying candidate chains until
 * one can be built end to end. CloseStub creates an editor scope and a
 * DomainLayoutActivityService, then tries the chains in the order that service yields them and
 * stops at the first success. For each chain, TryConfigureChain pushes an origin stream for the
 * first connection, through streams between neighbouring connections and a terminal stream for the
 * last, all into BuildBitmap. State holds the result of the latest step, and BuildBitmap is
 * cleared whenever a chain fails partway.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    internal sealed class PageOptionsActivityService : DatabaseManagerActivityService
    {
        public PageOptionsActivityService(IStreamingContext context, PRIRORA.RoutingEngine.Path segment)
            : base(context, segment)
        {
            this.FreeMenu();
        }

        protected override bool CloseStub()
        {
            // The chain service is nested inside the scope and disposed before it, because it
            // reads the scope's context while alive.
            using (var spec = new EditorScopeActivityService(this.EnableTeltanex, this.FormatXmlFile))
            {
                using (var chains = new DomainLayoutActivityService(spec))
                {
                    // Where is lazy, so chains are configured one at a time and the loop returns
                    // on the first that succeeds; later chains are never tried. Returning from
                    // inside the using blocks still disposes both objects.
                    foreach (var enabled in chains.CopyTeltanexAndClonePane.Where(this.TryConfigureChain))
                    {
                        this.EnableTeltanex.Trace.TraceEvent(
                            TraceEventType.Verbose, 0, "ExternallyStreamedSignal.ConfigureStreaming: succeeded on {0}.", enabled);

                        return true;
                    }
                }
            }

            this.EnableTeltanex.Trace.TraceEvent(TraceEventType.Warning, 0, 
                "ExternallyStreamedSignal.ConfigureStreaming: failed to find any valid chain of connections.");

            return false;
        }

        private bool TryConfigureChain(PageTypeActivityService chain)
        {
            var connections = chain.UnregisterTextFileAndClonePane;

            // An empty chain fails with NoPath before the try block, so BuildBitmap is not cleared
            // for it.
            if (connections.Length == 0)
            {
                this.State = Result.NoPath;
                return false;
            }

            var ok = false;

            try
            {
                // Trace for connections [a, b]: index 0 runs ConfigureOrigin(a, b) then
                // ConfigureThrough(a, b); index 1 has no next and runs ConfigureTerminal(b). A
                // single connection [a] gets ConfigureOrigin(a, null) and then
                // ConfigureTerminal(a).
                for (var index = 0; index < connections.Length; index++)
                {
                    var conn = connections[index];
                    var nextIndex = index + 1;
                    var next = connections.Length > nextIndex ? connections[nextIndex] : null;

                    if (index == 0)
                    {
                        if (!this.ConfigureOrigin(conn, next))
                        {
                            return false;
                        }
                    }

                    if (next != null)
                    {
                        if (!this.ConfigureThrough(conn, next))
                        {
                            return false;
                        }
                    }
                    else if (!this.ConfigureTerminal(conn))
                    {
                        return false;
                    }
                }
                ok = true;
            }
            finally
            {
                // ok stays false on any early return or exception, so the streams already pushed
                // for this chain are discarded before the next chain is tried.
                if (!ok)
                {
                    this.BuildBitmap.QuoteOptions();
                }
            }

            // Each successful Configure step sets State to Ok, so after a full pass this returns
            // true.
            return this.State == Result.Ok;
        }

        private bool ConfigureOrigin(PRIRORA.SolraLor.Connections.Connection conn, PRIRORA.SolraLor.Connections.Connection next)
        {
            // The builder is disposed once its stream is pushed; on failure its Result becomes
            // this object's State.
            using (var connOrig = new BuilderOptionsActivityService(this.EnableTeltanex, this.FormatXmlFile))
            {
                var origStream = connOrig.InsertPaneAndClonePane(conn, next);
                if (origStream == null)
                {
                    this.State = connOrig.Result;
                    return false;
                }
                this.BuildBitmap.CloseStub(origStream);
            }

            this.State = Result.Ok;
            return true;
        }

        private bool ConfigureThrough(PRIRORA.SolraLor.Connections.Connection conn, PRIRORA.SolraLor.Connections.Connection next)
        {
            // When the top of BuildBitmap is an origin stream that already feeds a through stream,
            // that through stream is pushed directly and no new one is built for this pair of
            // connections.
            if (this.BuildBitmap.IncreaseAction is OriginStream os && os.StreamToFeed is ThroughStream ts)
            {
                this.BuildBitmap.CloseStub(ts);
                this.State = Result.Ok;
                return true;
            }

            using (var connThrough = new SymbolOptionsActivityService(this.EnableTeltanex, this.FormatXmlFile, this.BuildBitmap))
            {
                var throughStream = connThrough.IncreaseNetworkAndClonePane(conn, next);
                if (throughStream == null)
                {
                    this.State = connThrough.Result;
                    return false;
                }
                this.BuildBitmap.CloseStub(throughStream);
            }

            this.State = Result.Ok;
            return true;
        }

        private bool ConfigureTerminal(PRIRORA.SolraLor.Connections.Connection conn)
        {
            using (var connTerm = new ViewTokenActivityService(this.EnableTeltanex, this.FormatXmlFile, this.BuildBitmap))
            {
                var termStream = connTerm.AddMenuItemAndClonePane(conn);
                if (termStream == null)
                {
                    this.State = connTerm.Result;
                    return false;
                }
                this.BuildBitmap.CloseStub(termStream);
            }

            this.State = Result.Ok;
            return true;
        }
    }
}
