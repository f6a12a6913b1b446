/*
 * Holds the ordered streams of one path and manages them on the nodes that own them. SortPlugin
 * appends streams, and UncheckAction reads the TX slot of the latest one. ExitXmlFile raises each
 * stream's usage on its node and attaches the list to the path. SearchComponent lowers usage and
 * detaches. UncheckRegistry asks AssistantFactoryAspectToken nodes to deallocate and empties the
 * list. Nodes are looked up each time by the stream's NodeID through
 * context.CleanOutline.PublishClient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.CmdInterp.Commands;
using PRIRORA.Severity;
using PRIRORA.RoutingEngine.Streaming;
using BookmarkManagerAspectToken = PRIRORA.RoutingEngine.Route.BookmarkManagerAspectToken;

namespace PRIRORA.RoutingEngine
{
    internal sealed class StreamLayoutAspectToken
    {
        public StreamLayoutAspectToken( OutlineContextAspectToken context )
        {
            this . context = context;
        }


        readonly OutlineContextAspectToken context;
        readonly List < Stream > streams = new List<Stream>();

        /// <summary>
        /// True once at least one stream is stored; UncheckRegistry makes it false again.
        /// </summary>
        public Boolean BatchBuildTemplate
        {
            get
            {
                return streams.Count > 0;
            }
        }


        public void SortPlugin(Stream stream)
        {
            // Duplicates are judged by List.Contains, that is, by the stream's equality, and they
            // throw instead of being added twice.
            if ( streams.Contains(stream) )
                throw new ArgumentException("Stream has already been stored", "stream");
            streams . Add( stream );
        }


        public Int16 UncheckAction()
        {
            if ( streams.Count == 0 )
                throw new InvalidOperationException("No streams have been stored");
            
            // Only the last stored stream is read, so the order of SortPlugin calls matters; that
            // stream must be a GroupAspectToken.
            var stream = streams[streams.Count - 1] as GroupAspectToken;
            if ( stream == null )
                throw new InvalidOperationException("Last stream does not support TX");

            return stream.TxSlot;
        }
        
        

        /// <summary>
        /// Usage counts are raised before the path is attached. A failed attach lowers them again,
        /// and so does an inactive stream, before the method returns false.
        /// </summary>
        public bool ExitXmlFile(BookmarkManagerAspectToken path)
        {
            // A partial failure is already rolled back inside IncrementUsageOfStreams, so no
            // decrement is needed here.
            if (! IncrementUsageOfStreams())
                return false;

            // Activity is checked on every stream, after usage has been raised.
            if ( streams.Any( IsInactive ) )
            {
                DecrementUsageOfStreams();
                return false;
            }

            if ( path.DeployOptions(streams) )
                return true;

            DecrementUsageOfStreams();

            return false;
        }


        public void SearchComponent( BookmarkManagerAspectToken path )
        {
            string pathName = null;

            // The trace text is built only when the switch enables Start; the same pathName
            // variable is passed by ref into each DeployCommand call.
            if ( context.cancelCount.Switch.ShouldTrace(TraceEventType.Start) )
            {
               context.cancelCount.TraceEvent
                    ( TraceEventType.Start
                    , 0
                    , "DisassociateStreamsFromPath({0})"
                    , PaneEventArgsAspectToken . DeployCommand( context . SortTemplate , path , ref pathName )
                    );
            }
            try
            {
                // Usage is lowered before DisconnectOptions runs, the reverse of ExitXmlFile. A
                // failed disconnect is only traced as an error, and nothing is thrown.
                DecrementUsageOfStreams();
                if (! path.DisconnectOptions() )
                {
                   context.cancelCount.TraceEvent
                        ( TraceEventType.Error
                        , 0
                        , "DisassociateStreamsFromPath({0}) path failed to clear streams"
                        , PaneEventArgsAspectToken . DeployCommand( context . SortTemplate , path , ref pathName )
                        );
                }
            }
            finally
            {
                // The finally block emits the Stop trace even when decrementing or disconnecting
                // throws.
                if ( context.cancelCount.Switch.ShouldTrace(TraceEventType.Stop) )
                {
                    context.cancelCount.TraceEvent
                        ( TraceEventType.Stop
                        , 0
                        , "DisassociateStreamsFromPath({0})"
                        , PaneEventArgsAspectToken . DeployCommand( context . SortTemplate , path , ref pathName )
                        );
                }
            }
        }


        public void UncheckRegistry()
        {
            foreach ( var stream in streams )
            {
                var process =
                        context . CleanOutline
                                . PublishClient
                                . SortPlugin( stream . NodeID );

                // Only AssistantFactoryAspectToken nodes deallocate; streams whose node is of
                // another type or is not found are skipped.
                if ( process is AssistantFactoryAspectToken )
                {
                    var result = (process as AssistantFactoryAspectToken) . UpdateServer( stream );

                    // dataEnabled counts as an acceptable result alongside syncObjectSet; anything
                    // else is only traced.
                    if ( result != PackageSetAspectToken.syncObjectSet && result != PackageSetAspectToken.dataEnabled )
                    {
                        context.cancelCount.TraceEvent
                            ( TraceEventType.Error
                            , 0
                            , "Deconfigure: failed to deallocate \"{0}\": {1}"
                            , stream
                            , result
                            );
                    }
                }
            }

            // The list is cleared whatever the results, so these streams cannot be deallocated a
            // second time through this object.
            streams.Clear();
        }


        bool IncrementUsageOfStreams()
        {
            // TakeWhile stops the lazy Select at the first failure, so later streams are never
            // incremented and the failing one is not in looped. With four streams where the third
            // fails, looped holds two. Those two are decremented again through SaveStub, and the
            // fourth is untouched.
            var looped = streams.Select( IncrementUsage )
                                    .TakeWhile( Succeeded )
                                    .ToArray ();

            bool incomplete = looped.Length != streams.Count;

            if (incomplete)
            {
                foreach ( var process in looped )
                {
                    process . node . SaveStub( process . stream );
                }
            }
            
            // True only when every stream was incremented; an empty list counts as complete.
            return !incomplete;
        }



        void DecrementUsageOfStreams()
        {
            foreach ( var stream in streams )
            {
                var process =
                        context . CleanOutline
                                . PublishClient
                                . SortPlugin( stream . NodeID );

                // Streams whose node can no longer be found are skipped; the SaveStub result is
                // only traced at Verbose level.
                if ( process != null )
                {
                    var result = process . SaveStub( stream );
                
                    context.cancelCount.TraceEvent
                        ( TraceEventType.Verbose
                        , 0
                        , "DecrementUsageOfStreams: decrement usage of \"{0}\": {1}"
                        , stream
                        , result
                        );
                }
            }
        }


        static bool IsInactive(Stream stream)
        {
            return ! stream.Active;
        }


        PageProviderAspectToken<PackageSetAspectToken , Stream, AssistantListAspectToken> IncrementUsage(Stream stream)
        {
            var process =
                    context.CleanOutline
                        . PublishClient
                        . SortPlugin(stream.NodeID);

            PackageSetAspectToken result;
            // A missing node yields namesDisposed without a trace, which Succeeded treats as a
            // failure.
            if ( process == null )
            {
                result = PackageSetAspectToken.namesDisposed;
            }
            else
            {
                result = process.ShowDevice(stream);
                if (result != PackageSetAspectToken.syncObjectSet)
                {
                    context.cancelCount.TraceEvent
                        ( TraceEventType.Error
                        , 0
                        , "IncrementUsageOfStreams: increment usage of \"{0}\": {1}"
                        , stream
                        , result
                        );
                }
            }

            // The node travels with the result, so a rollback can call SaveStub on the same node
            // object without a second lookup.
            return new PageProviderAspectToken<PackageSetAspectToken, Stream, AssistantListAspectToken>
                                                    (result, stream, process);
        }

        static bool Succeeded(
                PageProviderAspectToken<PackageSetAspectToken, Stream, AssistantListAspectToken> usage
            )
        {
            return usage.result == PackageSetAspectToken.syncObjectSet;
        }
    }
}
