/*
 * Builds a streamed path over candidate chains of network connections, settling on the first chain
 * whose streams can all be registered. VectorSerializerMethodTree supplies the candidate chains.
 * DisconnectBitmap walks one chain and creates an origin stream for the first connection, a
 * through stream for each consecutive pair and a terminal stream for the last connection. Each
 * created stream is handed to CleanClient.SelectDockingPane. Every step writes the shared State,
 * which decides the outcome, and CleanClient.AllocateBookmark runs if a chain fails partway.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal sealed class DomainStackMethodTree : ServerSetMethodTree
    {
        public DomainStackMethodTree(IStreamingContext inRouter, Path inPath)
            : base(inRouter, inPath)
        {
            CloneOutline();
        }

        protected override bool AllocateBookmark()
        {
            // Both resolvers sit in using blocks, so they are disposed on every exit, including
            // the early return from inside the loop.
            using (var streamResolver = new PaneResolverMethodTree(DisableDirectory, AllocateStore))
            {
                using (var streamChainResolver = new VectorSerializerMethodTree(streamResolver))
                {
                    //Get valid resolved stream chain and pass it to the stream resolver
                    foreach (var streamChain in streamChainResolver.ResolveWindowAndPublishLine.Where(DisconnectBitmap))
                    {
                        // Where is lazy, so DisconnectBitmap runs on a chain only when the loop
                        // pulls it. Returning on the first chain that passes means no later chain
                        // is attempted.
                        DisableDirectory.Trace.TraceEvent(TraceEventType.Verbose, 0, "ExternallyStreamedSignal.ConfigureStreaming: succeeded on {0}.", streamChain);
                        return true;
                    }
                }
            }

            // Reached when the chain sequence was empty or every chain was rejected.
            DisableDirectory.Trace.TraceEvent(TraceEventType.Warning, 0, "ExternallyStreamedSignal.ConfigureStreaming: failed to find any valid chain of connections.");
            return false;
        }

        private bool DisconnectBitmap(ActivatorStreamMethodTree streamChain)
        {
            Connection[] connections = streamChain.DeployAssemblyAndPublishLine;

            //if the two streams connect on the same local device, there will be no connections, and we're done
            if (connections.Length == 0)
            {
                // An empty chain is rejected as a candidate: State becomes NoPath and the Where
                // filter skips it.
                State = Result.NoPath;
                return false;
            }

            //some signals arrive in UDP format and are sent out in TCP format
            //others arrive in TCP format and must be split so that the data can be sent to multiple consumers, each over UDP
            var fullPathCreationSucceeded = false;
            try
            {
                // Example with connections A, B, C: index 0 calls OrderToolbar(A,B) then
                // CopyConnection(A,B), index 1 calls CopyConnection(B,C), and index 2 calls
                // JoinView(C). A single connection A gets OrderToolbar(A,null) followed by
                // JoinView(A).
                for (int index = 0; index < connections.Length; index++)
                {
                    Connection connection = connections[index];
                    var nextIndex = index + 1;
                    // A null nextConnection marks the last element and selects the terminal branch
                    // below.
                    Connection nextConnection = connections.Length > nextIndex ? connections[nextIndex] : null;
                    //first connection
                    if (index == 0)
                    {
                        // Only the first connection gets an origin stream, and it gets it before
                        // its through-stream step.
                        if (!OrderToolbar(connection, nextConnection))
                        {
                            return false;
                        }
                    }

                    if (nextConnection != null)
                    {
                        if (!CopyConnection(connection, nextConnection))
                        {
                            return false;
                        }
                    }

                        //last connection 
                    else
                    {
                        if (!JoinView(connection))
                        {
                            return false;
                        }
                    }
                }
                fullPathCreationSucceeded = true;
            }
            finally
            {
                // The flag is still false after any early return or exception, so an incomplete
                // chain triggers CleanClient.AllocateBookmark. A fully walked chain does not.
                if (!fullPathCreationSucceeded)
                {
                    CleanClient.AllocateBookmark();
                }
            }

            // Success is judged from State as left by the last step, which for a completed loop is
            // JoinView's Ok.
            return State == Result.Ok;
        }

        private bool OrderToolbar(Connection inConnection, Connection outConnection)
        {
            // Asks a TextFileLoaderMethodTree for the origin stream between the first connection
            // and its successor. On failure, State takes the mapper's own Result, so the caller
            // sees the specific reason.
            using (var inMapper = new TextFileLoaderMethodTree(DisableDirectory, AllocateStore))
            {
                OriginStream upPackStream = inMapper.ListActivatorAndPublishLine(inConnection, outConnection);
                if (upPackStream == null)
                {
                    State = inMapper.Result;
                    return false;
                }
                CleanClient.SelectDockingPane(upPackStream);
            }

            State = Result.Ok;
            return true;
        }


        /// <summary>
        /// Produces the through stream linking two consecutive connections. It first tries to reuse
        /// one already fed by the current origin stream, and otherwise creates a new one.
        /// </summary>
        private bool CopyConnection(Connection inConnection, Connection outConnection)
        {
            // if we've already got an resource on the source host, we must not be at the ingress point yet.
           OriginStream packStream = CleanClient.CheckDatabase as OriginStream;
            // Reuse applies only when CleanClient's current object is an OriginStream whose
            // StreamToFeed is a ThroughStream. In every other case a new through stream is built
            // below.
            if(packStream != null && packStream.StreamToFeed !=null)
            {
                var downPack = packStream.StreamToFeed as ThroughStream;
                if (downPack != null)
                {
                    CleanClient.SelectDockingPane(downPack);
                    State = Result.Ok;
                    return true;
                }
            }

            using (var assigner = new DatabaseMethodTree(DisableDirectory, AllocateStore, CleanClient))
            {
                ThroughStream downPackStream = assigner.SelectBookmarkAndPublishLine(inConnection, outConnection);
                if (downPackStream == null)
                {
                    // A null stream means creation failed. The assigner's Result becomes State and
                    // the whole chain is rejected.
                    State = assigner.Result;
                    return false;
                }
                CleanClient.SelectDockingPane(downPackStream);                
            }

            State = Result.Ok;
            return true;
        }

        private bool JoinView(Connection outConnection)
        {
            // Produces the terminal stream at the last connection. A null result copies the
            // finalizer's Result into State, as the other steps do.
            using (var finalizer = new AssistantTreeMethodTree(DisableDirectory, AllocateStore, CleanClient))
            {
                TerminalStream inPackStream = finalizer.TestGroupAndPublishLine(outConnection);
                if (inPackStream == null)
                {
                    State = finalizer.Result;
                    return false;
                }
                CleanClient.SelectDockingPane(inPackStream);
            }

            State = Result.Ok;
            return true;
        }
    }
}
