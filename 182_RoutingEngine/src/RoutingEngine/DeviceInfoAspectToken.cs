/*
 * Keeps the network nodes keyed by HostID and drives the configurators for every path of a route.
 * SortPlugin creates one configurator per path through
 * TextFileFactoryAspectToken.ContextSetAspectToken.DeployCommand and stops at the first whose
 * State is not syncObjectSet. When it stops early, it calls ReplaceToolbar on the configurators
 * already created. UncheckAction makes the same DeployCommand and ReplaceToolbar calls for each
 * path that has any ToggleOptions.
 */
using System;
using System.Linq;
using System.Diagnostics.Contracts;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using BookmarkManagerAspectToken = PRIRORA.RoutingEngine.Route.BookmarkManagerAspectToken;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Holds the network nodes by host and sets up or tears down the paths of a route.
    /// </summary>
    public sealed class DeviceInfoAspectToken
    {
        public DeviceInfoAspectToken(OutlineContextAspectToken context)
        {
            this.context = context;
        }

        
        
        readonly OutlineContextAspectToken context;


        internal PartitionDictionaryAspectToken < HostID , AssistantListAspectToken > PublishClient
        {
            get
            {
                return nodes;
            }
        }


        /// <summary>
        /// Stores the node under its ReplaceToolbar value and returns what AttachFile reports.
        /// </summary>
        public Boolean BatchBuildTemplate(AssistantListAspectToken node)
        {
            return PublishClient.AttachFile(node.ReplaceToolbar, node);
        }



        internal PackageSetAspectToken SortPlugin(PRIRORA.RoutingEngine.Route routeSet)
        {
            var routes = routeSet.ProcessIcon.ToArray();

            // TakeWhile pulls the lazy Select one item at a time, so creation stops after the
            // first failing configurator; that one is not kept and later paths are never tried.
            // With three paths where the second fails, the list holds only the first and the third
            // is never created.
            var processOptions = routes.Select( CreateConfigurator )
                                        .TakeWhile( Succeeded )
                                        .ToList();

            // An empty route also takes this branch, since zero paths equals zero successes.
            if ( routes.Length == processOptions.Count )
                return PackageSetAspectToken.syncObjectSet;

            // Only the configurators that succeeded get ReplaceToolbar, in the order they were
            // created.
            foreach ( var processXmlFile in processOptions )
            {
                processXmlFile.ReplaceToolbar();
            }

            return PackageSetAspectToken.propStoreSet;

        }



        internal PackageSetAspectToken UncheckAction(PRIRORA.RoutingEngine.Route routeSet)
        {
            foreach ( var route in routeSet.ProcessIcon )
            {
                if ( route.ToggleOptions.Any() )
                {
                    TextFileFactoryAspectToken
                                .ContextSetAspectToken
                                .DeployCommand
                                    ( this.context
                                    , route
                                    )
                                .ReplaceToolbar();
                }
            }

            // Returns syncObjectSet whatever the configurators did.
            return PackageSetAspectToken.syncObjectSet;
        }


        private TextFileFactoryAspectToken CreateConfigurator(BookmarkManagerAspectToken path)
        {
            return TextFileFactoryAspectToken.ContextSetAspectToken.DeployCommand(this.context, path);
        }

        static bool Succeeded(TextFileFactoryAspectToken configurator)
        {
            return configurator.State == PackageSetAspectToken.syncObjectSet;
        }


        readonly PartitionDictionaryAspectToken
                    < HostID
                    , AssistantListAspectToken
                    >
                nodes = new PartitionDictionaryAspectToken
                                <HostID
                                ,AssistantListAspectToken
                                >
                            ();
    }
}
