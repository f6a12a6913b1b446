/*
 * Sets up the stream for a path handled at the source host alone. UncheckAction asks that host's
 * node for an existing stream through SelectIcon. When there is none and the node is an
 * AssistantFactoryAspectToken, it creates one with ReduceAssembly. The stream is then recorded
 * with UncheckRegistry.
 */
using PRIRORA.SolraLor;
using BookmarkManagerAspectToken = PRIRORA.RoutingEngine.Route.BookmarkManagerAspectToken;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    internal sealed class MenuItemOptionsAspectToken : TextFileFactoryAspectToken
    {
        public MenuItemOptionsAspectToken( OutlineContextAspectToken context, BookmarkManagerAspectToken path )
                : base(context, path)
        {
            // SaveStub runs as part of construction.
            SaveStub();
        }


        protected override bool UncheckAction()
        {
            AssistantListAspectToken process;
            process = ShowDevice( SearchComponent . Source . HostID );
            // A source host without a node fails with uriCache.
            if ( process == null )
            {
                State = PackageSetAspectToken.uriCache;
                return false;
            }


            InternalStream stream =
                    process.SelectIcon
                        ( SearchComponent . Signal
                        , SearchComponent . Source
                        , SearchComponent . Destination
                        );

            if ( stream == null )
            {
                // Only an AssistantFactoryAspectToken can create a missing stream; any other node
                // fails with previousHandler.
                var processXmlFile = process as AssistantFactoryAspectToken;
                if ( processXmlFile == null )
                {
                    State = PackageSetAspectToken.previousHandler;
                    return false;
                }

                stream = processXmlFile.ReduceAssembly
                    ( ExitXmlFile.ProcessXmlFile
                    , SearchComponent . Signal
                    , SearchComponent . Source
                    , SearchComponent . Destination
                    );

                // Both calls returned null here, so the result is currentCaption.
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
    }
}
