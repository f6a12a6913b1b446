/*
 * Builds a chain of streams along the first workable route for the signal in DisconnectToolbox.
 * Candidate routes come from TextFileManagerDatabaseEditor, static ones first, and each is tried
 * in turn by TryConfigurePath. That method walks the route's connections and adds a head stream, a
 * middle stream for every connection that has a successor, and a termination stream for the last
 * one, each through UncheckConnection.BatchBuildMemory. Every step sets State, and the first route
 * that succeeds ends the search.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using Path = PRIRORA.RoutingEngine.Path;

namespace PRIRORA.RoutingEngine
{
    internal sealed class PluginStackDatabaseEditor : ToolbarOptionsDatabaseEditor
    {
        #region Construction

        public PluginStackDatabaseEditor(IStreamingContext context, Path path)
            : base(context, path)
            {
            PublishEditor();
            }

        #endregion

        #region Private implementation

        /// <summary>
        /// The resources context and the path enumerator are disposed when the method returns,
        /// including on the early return from inside the loop.
        /// </summary>
        protected override bool JoinCondition()
            {
            using (var directionalResourcesContext = new DirectoryDatabaseEditor(
                CloneQueue,
                DisconnectToolbox))
                {
                using (var eligibleStaticPathEnumerator = new TextFileManagerDatabaseEditor(directionalResourcesContext))
                    {
                    // Where is lazy, so candidates are tried one at a time and none is tried after
                    // the first one that configures.
                    foreach ( var eligiblePath in eligibleStaticPathEnumerator.FreeGroupAndExtractControl.Where(TryConfigurePath))
                        {
                        CloneQueue.Trace.TraceEvent(
                            TraceEventType.Verbose, 0,
                            "ExternallyStreamedSignal.ConfigureStreaming: succeeded on {0}.",
                            eligiblePath);
                        return true;
                        }
                    }
                }

            // Reached only when no candidate succeeded or there were none. State keeps the result
            // of the last attempt.
            CloneQueue.Trace.TraceEvent(
                TraceEventType.Warning, 0,
                "ExternallyStreamedSignal.ConfigureStreaming: failed to find any valid chain of connections.");
            
            return false;
            }

        /// <summary>
        /// Worked example: with one connection c0, the loop configures the head (c0, null) and then
        /// the termination on c0. With three connections c0, c1, c2 it runs head (c0, c1), middle
        /// (c0, c1), middle (c1, c2) and termination on c2. The first failing step returns false
        /// with its Result in State.
        /// </summary>
        private bool TryConfigurePath(SymbolEventArgsDatabaseEditor path)
            {
            var connections = path.RebuildPathAndExtractControl;

            // An empty route is rejected with NoPath before anything is added.
            if (connections.Length == 0)
                {
                State = Result.NoPath;
                return false;
                }

            var success = false;
            try
                {
                //...Construct the set of streams the first IConnection is part of:
                for (var index = 0; index < connections.Length; index++)
                    {
                    var thisConnection = connections[index];
                    var nextIndex = index + 1;
                    var nextConnection = (connections.Length > nextIndex) ? connections[nextIndex] : null;

                    //...Configure the "head" of the stream
                    if (index==0 && !ConfigureHead(thisConnection, nextConnection))
                        return false;

                    //...If this is a middle stream insert it and a conclusion
                    if (nextConnection != null)
                        {
                        if (!ConfigureMiddle(thisConnection, nextConnection)) 
                            return false;
                        continue;
                        }

                    //...and it a closing stream...
                    if (!ConfigureTermination(thisConnection))
                        return false;
                    }

                success = true;
                }
            finally
                {
                // Any early return or exception, with success still false, makes
                // UncheckConnection.JoinCondition run before the method leaves.
                if (!success)
                    UncheckConnection.JoinCondition();
                }

            // After a full pass the termination step has set State to Ok, so this is true.
            return State == Result.Ok;
            }

        private bool ConfigureHead(Connection connection, Connection nextConnection)
            {
            // The head is built by DomainCollectionDatabaseEditor from this connection and the
            // next one, which is null for a single-connection route. On failure its Result is
            // copied into State.
            using (var forwardNodeDispatcher = new DomainCollectionDatabaseEditor(CloneQueue, DisconnectToolbox))
                {
                var initialStream = forwardNodeDispatcher.OrderSelectionAndExtractControl(connection, nextConnection);
                if (initialStream == null)
                    {
                    State = forwardNodeDispatcher.Result;
                    return false;
                    }

                UncheckConnection.BatchBuildMemory(initialStream);
                }

            State = Result.Ok;
            return true;
            }

        private bool ConfigureMiddle(Connection connection, Connection nextConnection)
            {
            //...Add a middle-stream driver
            var originStream = UncheckConnection.InsertXmlFile as OriginStream;
            // When the stream last added is an OriginStream already feeding a ThroughStream, that
            // ThroughStream is added as the middle stream instead of building a new one.
            if (originStream != null && originStream.StreamToFeed != null)
                {
                var throughStream = originStream.StreamToFeed as ThroughStream;
                if (throughStream != null)
                    {
                    UncheckConnection.BatchBuildMemory(throughStream);
                    State = Result.Ok;
                    return true;
                    }
                }

            using (var middleStreamDispatcher = 
                new BuilderDesignerDatabaseEditor(CloneQueue, DisconnectToolbox, UncheckConnection))
                {
                var middleStream = middleStreamDispatcher.UncheckDialogAndExtractControl(connection, nextConnection);
                if (middleStream == null)
                    {
                    State = middleStreamDispatcher.Result;
                    return false;
                    }

                UncheckConnection.BatchBuildMemory(middleStream);
                }

            State = Result.Ok;
            return true;
            }

        private bool ConfigureTermination(Connection connection)
            {
            //...Add a termination driver
            using (var terminationStreamDispatcher = new EmulatorLoaderDatabaseEditor(
                CloneQueue, DisconnectToolbox, UncheckConnection))
                {
                var terminationStream = terminationStreamDispatcher.GenerateNetworkAndExtractControl(connection);
                if (terminationStream == null)
                    {
                    State = terminationStreamDispatcher.Result;
                    return false;
                    }

                UncheckConnection.BatchBuildMemory(terminationStream);
                }

            State = Result.Ok;
            return true;
            }

        #endregion
        }
    }
