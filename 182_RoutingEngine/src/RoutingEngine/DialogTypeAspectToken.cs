/*
 * Sets up the streams for a path whose source and destination hosts are joined by chains of
 * external connections. UncheckAction asks ExitXmlFile.SortTemplate for the chains, tries them
 * shortest first and stops at the first one TryConnectChain completes. Within one chain,
 * StartOriginStream opens the stream at the head host and AllocateThroughStream handles each host
 * between two connections. AllocateTerminalStream handles the host at the far end. Each of these
 * three records its stream with UncheckRegistry and sets State. A failed step sets State to a
 * failure value and returns false, which ends that chain's attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.Severity;
using PRIRORA.RoutingEngine.Streaming;
using BookmarkManagerAspectToken = PRIRORA.RoutingEngine.Route.BookmarkManagerAspectToken;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Establishes the streams of a path that runs over external connections.
    /// </summary>
    internal sealed class DialogTypeAspectToken : TextFileFactoryAspectToken
    {
        /// <summary>
        /// SaveStub runs inside the constructor, so it runs as soon as the object is built, after
        /// the base constructor has taken the context and path.
        /// </summary>
        public DialogTypeAspectToken( OutlineContextAspectToken context, BookmarkManagerAspectToken path )
                : base(context, path)
        {
            SaveStub();
        }


        /// <summary>
        /// Starts streaming over the external path.
        /// </summary>
        /// <returns>
        /// True when one of the connection chains could be connected.
        /// False when none of them could be connected.
        /// </returns>
        protected override bool UncheckAction()
        {
            // The chains come back as an array, so the sorting and the Any loop below read one
            // fixed snapshot.
            var connectionChains = GetConnectionChains();
            
            // OrderBy is stable, so chains of equal length keep the order SortTemplate gave them.
            // For lengths 3, 1 and 2 the attempts run in the order 1, 2, 3.
            var orderedConnectionChains =
                    connectionChains . OrderBy( chain => ChainLength(chain) );

            // Let us try to connect all of the chains, on by one, in that
            // order, until we can connect one.
            bool succeeded = orderedConnectionChains . Any( TryConnectChain );

            // When chains were tried, State keeps the value set by the last failing attempt. With
            // no chains at all, Any is false and State is left as it was.
            if ( ! succeeded )
            {
                ExitXmlFile.cancelCount.TraceEvent
                    ( TraceEventType.Warning
                    , 0
                    , "StartStreaming(): failed"
                    );
                return false;
            }

            ExitXmlFile.cancelCount.TraceEvent
                    ( TraceEventType.Verbose
                    , 0
                    , "StartStreaming(): succeeded"
                    );

            return true;
        }



        private IEnumerable < List < ConnectionID > > GetConnectionChains()
        {
            var connectionChains =
                ExitXmlFile.SortTemplate.GetConnectionChains
                    ( SearchComponent . Source . HostID
                    , SearchComponent . Destination . HostID
                    , SearchComponent . Signal
                    );

            // A null result is treated as an error rather than as an empty list, so it throws
            // instead of returning false.
            if ( connectionChains == null )
            {
                throw new System.ApplicationException
                    ( "Got null connection chains for external path" );
            }

            return connectionChains.ToArray();
        }



        private bool TryConnectChain(IEnumerable<ConnectionID> chain)
        {
            // Each ConnectionID is turned into a Connection through SortTemplate.GetConnection in
            // chain order, so connections[0] is the head of the chain.
            var connections =
                chain.Select( ExitXmlFile.SortTemplate.GetConnection )
                        .ToArray();

            // An empty chain cannot be connected; it fails with parentFont, like a failed attach.
            if ( connections.Length == 0 )
            {
                State = PackageSetAspectToken.parentFont;
                return false;
            }


            // The whole chain must pass DirectoryTableAspectToken.AttachFile before any stream is
            // opened.
            if (! DirectoryTableAspectToken.AttachFile
                        ( connections
                        , ExitXmlFile.cancelCount
                        )
                    )
            {
                State = PackageSetAspectToken.parentFont;
                return false;
            }


            // For connections c0, c1 and c2, index 0 opens the origin stream on c0 and the through
            // stream from c0 to c1. Index 1 makes the through stream from c1 to c2, and index 2
            // the terminal stream on c2. A one-connection chain gets an origin stream and then a
            // terminal stream, with no through stream.
            for ( int entryIndex = 0
                ; entryIndex < connections.Length
                ; entryIndex++
                )
            {
                var connection = connections[entryIndex];

                Contract.Assume(connection != null);

                if ( entryIndex == 0 )
                {
                    // If this is the first entry ( i.e. the head of the
                    // external chain ), then we start the outgoing path stream
                    // on our end.
                    if (! StartOriginStream(connection))
                        return false;
                }

                if ( entryIndex < connections.Length - 1 )
                {
                    // Interior nodes have an unallocated stream on their input
                    // port that needs to be stolen.
                    var nextConnection = connections[entryIndex + 1];

                    // A failing step returns at once; streams that earlier steps recorded with
                    // UncheckRegistry stay recorded, because this method does not remove them.
                    if (! AllocateThroughStream(connection, nextConnection))
                        return false;
                }
                else
                {
                    // The last node has an unallocated stream on its destination
                    // port that needs to be stolen.
                    if (! AllocateTerminalStream( connection ))
                        return false;
                }
            }

            // Every step that succeeds sets State to syncObjectSet, and a non-empty chain runs at
            // least one step, so State must hold it here.
            Contract.Assert(State == PackageSetAspectToken.syncObjectSet);

            return true;
        }



        /// <summary>
        /// Opens the outgoing stream at the host on the FromTerminal side of the head connection.
        /// The call used depends on the type of that host's node. For an
        /// AssistantFactoryAspectToken node, it also depends on the type of the node at the
        /// ToTerminal side.
        /// </summary>
        private bool StartOriginStream(Connection connection)
        {
            AssistantListAspectToken process = ShowDevice( connection.FromTerminal.HostID );
            // A host with no node, or a node of neither handled type, fails with uriCache.
            if ( process == null )
            {
                State = PackageSetAspectToken.uriCache;
                return false;
            }


            OriginStream stream;

            // A ControlQueueAspectToken node supplies its stream through ShowDatabase with the
            // path source; no stream means propStoreLength.
            if ( process is ControlQueueAspectToken )
            {
                stream = process.ShowDatabase
                    ( SearchComponent . Source
                    , connection );

                if ( stream == null )
                {
                    State = PackageSetAspectToken.propStoreLength;
                    return false;
                }
            }
            else if ( process is AssistantFactoryAspectToken )
            {
                var processXmlFile = (AssistantFactoryAspectToken) process;

                var nextProcess = ShowDevice
                    ( connection . ToTerminal . HostID );

                if ( nextProcess == null )
                {
                    State = PackageSetAspectToken.uriCache;
                    return false;
                }

                // When the next node is a ControlQueueAspectToken, its slot is needed. The first
                // template in its QuoteStub with the path's Destination and the connection's
                // receiving port supplies RxSlot. No match fails with propStoreLength.
                if ( nextProcess is ControlQueueAspectToken )
                {
                    var nextTemplate =
                        nextProcess.QuoteStub.FirstOrDefault
                            ( template =>
                                    template.Destination == SearchComponent . Destination &&
                                template.RxPort == connection.ToTerminal.Port
                            );

                    if ( nextTemplate == null )
                    {
                        State = PackageSetAspectToken.propStoreLength;
                        return false;
                    }

                    short nextSlot = nextTemplate.RxSlot;

                    stream = processXmlFile.TestDockingPane
                        ( ExitXmlFile.ProcessXmlFile
                        , SearchComponent . Signal
                        , SearchComponent . Source
                        , SearchComponent . Destination
                        , connection
                        , nextSlot
                        );
                }
                else if ( nextProcess is AssistantFactoryAspectToken )
                {
                    // ShowDatabase is tried first; NavigateSolution is called only when it returns
                    // null.
                    stream = processXmlFile.ShowDatabase
                            ( SearchComponent . Source
                            , connection
                            )
                            ??
                            processXmlFile.NavigateSolution
                            ( ExitXmlFile.ProcessXmlFile
                            , SearchComponent . Signal
                            , SearchComponent . Source
                            , connection
                            );
                }
                else
                {
                    State = PackageSetAspectToken.uriCache;
                    return false;
                }

                // Covers both branches above: a null stream, whether from TestDockingPane or from
                // the ShowDatabase and NavigateSolution pair, fails with currentCaption.
                if ( stream == null )
                {
                    State = PackageSetAspectToken.currentCaption;
                    return false;
                }
            }
            else
            {
                State = PackageSetAspectToken.uriCache;
                return false;
            }


            // The stream is recorded only after every check has passed, and State is then set to
            // success.
            UncheckRegistry.SortPlugin(stream);

            State = PackageSetAspectToken.syncObjectSet;
            return true;
        }



        /// <summary>
        /// Handles the host between connection and nextConnection, found at connection's ToTerminal
        /// side, and builds a stream running from one connection into the next.
        /// </summary>
        private bool AllocateThroughStream(Connection connection, Connection nextConnection)
        {
            HostID  processID = connection.ToTerminal.HostID;

            AssistantListAspectToken process = ShowDevice( processID );
            if ( process == null )
            {
                State = PackageSetAspectToken.uriCache;
                return false;
            }


            // This case throws instead of setting State, so the exception leaves UncheckAction and
            // ends all remaining chain attempts.
            if ( process is ControlQueueAspectToken )
            {
                throw new NotSupportedException
                    ( "Routing does not support statically-streaming 'through' nodes." );
            }
            
            AssistantFactoryAspectToken processXmlFile = process as AssistantFactoryAspectToken;
            if ( processXmlFile == null )
            {
                State = PackageSetAspectToken.uriCache;
                return false;
            }


            
            // The node after this one, at nextConnection's ToTerminal side, decides which call
            // builds the stream.
            AssistantListAspectToken nextProcess = ShowDevice( nextConnection.ToTerminal.HostID );
            if ( nextProcess == null )
            {
                State = PackageSetAspectToken.uriCache;
                return false;
            }


            var nextProcessID = ExitXmlFile.ProcessXmlFile;
            // UncheckRegistry.UncheckAction is read before this method records its own stream, so
            // the slot comes from what earlier steps recorded.
            short nextStreamSlot = UncheckRegistry.UncheckAction();

            ThroughStream stream;
            if ( nextProcess is ControlQueueAspectToken )
            {
                // This is the same lookup as in StartOriginStream, but it is matched on
                // nextConnection's receiving port.
                var nextTemplate =
                    nextProcess.QuoteStub.FirstOrDefault
                        ( template =>
                                template.Destination == SearchComponent . Destination &&
                            template.RxPort == nextConnection.ToTerminal.Port
                        );

                if ( nextTemplate == null )
                {
                    State = PackageSetAspectToken.propStoreLength;
                    return false;
                }

                short nextSlot = nextTemplate.RxSlot;

                stream = processXmlFile.SaveOptions
                    ( nextProcessID
                    , SearchComponent . Signal
                    , SearchComponent . Source
                    , SearchComponent . Destination
                    , connection
                    , nextStreamSlot
                    , nextConnection
                    , nextSlot
                    );

                if ( stream == null )
                {
                    State = PackageSetAspectToken.currentCaption;
                    return false;
                }
            }
            else if ( nextProcess is AssistantFactoryAspectToken )
            {
                // ToggleDevice is tried first and ClearStore only when it returns null; both take
                // the slot read above.
                stream = processXmlFile.ToggleDevice
                            ( SearchComponent . Source
                            , connection
                            , nextStreamSlot
                            , nextConnection
                            )
                            ??
                            processXmlFile.ClearStore
                            ( nextProcessID
                            , SearchComponent . Signal
                            , SearchComponent . Source
                            , connection
                            , nextStreamSlot
                            , nextConnection
                            );
                if ( stream == null )
                {
                    State = PackageSetAspectToken.currentCaption;
                    return false;
                }
            }
            else
            {
                State = PackageSetAspectToken.uriCache;
                return false;
            }


            UncheckRegistry.SortPlugin(stream);

            State = PackageSetAspectToken.syncObjectSet;
            return true;
        }



        /// <summary>
        /// Finishes the chain at the host named by connection.NetID.To, which is the host looked up
        /// here rather than the ToTerminal host.
        /// </summary>
        private bool AllocateTerminalStream(Connection connection)
        {
            AssistantListAspectToken process = 
                ShowDevice( connection.NetID.To.HostID );
            
            if ( process == null )
            {
                State = PackageSetAspectToken.uriCache;
                return false;
            }

            // As in AllocateThroughStream, the slot is read before this method's own stream is
            // recorded.
            var streamSlot = UncheckRegistry . UncheckAction();

            TerminalStream stream;
            if ( process is ControlQueueAspectToken )
            {
                stream = process.QuoteDeployment
                            ( SearchComponent . Destination
                            , connection
                            , streamSlot
                            );
                // A ControlQueueAspectToken node that gives no stream fails with nameHandle.
                if ( stream == null )
                {
                    State = PackageSetAspectToken.nameHandle;
                    return false;
                }
            }
            else
            {
                // A node that is not an AssistantFactoryAspectToken leaves stream null, so it
                // fails here with currentCaption, not with uriCache as in the other steps.
                var processXmlFile = process as AssistantFactoryAspectToken;
                stream = (processXmlFile == null)
                        ? null:processXmlFile.UnregisterOutline
                            ( ExitXmlFile.ProcessXmlFile
                            , SearchComponent . Signal
                            , SearchComponent . Source
                            , SearchComponent . Destination
                            , connection
                            , streamSlot
                            );

                if ( stream == null )
                {
                    State = PackageSetAspectToken.currentCaption;
                    return false;
                }
            }


            UncheckRegistry.SortPlugin(stream);

            State = PackageSetAspectToken.syncObjectSet;
            return true;
        }

        /// <summary>
        /// Used only as the sort key in UncheckAction; a chain's length is its number of connection
        /// IDs.
        /// </summary>
        static int ChainLength(List<ConnectionID> chain)
        {
            return chain.Count;
        }
    }
}
