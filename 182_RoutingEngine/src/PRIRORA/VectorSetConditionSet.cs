/*
 * Registers the routing engine's console commands when the server starts. MEF exports the class as
 * a shared IServerBootstrapComponent and builds it through its importing constructor, and
 * registration happens as a side effect of that construction. The constructor adds a ROUTER level
 * to the singleton interpreter and fills a "Route" sub-level and a "Streaming" sub-level. Each
 * command comes from a condition-set object built with the routing context.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA {
    namespace RoutingEngine {
        /// <summary>
        /// The Shared creation policy gives one instance per container, so the commands are
        /// registered once per container.
        /// </summary>
        [PartCreationPolicy( CreationPolicy.Shared )]
        [Export( typeof( IServerBootstrapComponent ) )]
        internal sealed class VectorSetConditionSet : ServerBootstrapComponent {
            /// <summary>
            /// The constructor is private, so only MEF creates this class, supplying both
            /// dependencies from the container.
            /// </summary>
            [ImportingConstructor]
            private VectorSetConditionSet( IRoutingContext routingContext,
                                          SignalTypeStreamerRegistry triggerTypeStreamerRegistry ) {
                var routerCmdLevel = new CmdLevel( "ROUTER",
                                                   "Routing engine commands" );
                // The ROUTER level is added to the interpreter before its sub-levels are filled,
                // and each AddCmd returns the level so the calls can be chained.
                Singleton<Interp>.Instance.AddCmd( routerCmdLevel );
                routerCmdLevel.FindOrAddLevel( "Route",
                                               "Make, unmake and interrogate routes" )
                              .AddCmd( new ProcessConditionSet( routingContext ).GenerateToolbar )
                              .AddCmd( new DiskCollectionConditionSet( routingContext ).GenerateProject )
                              .AddCmd( new SelectionStreamConditionSet( routingContext ).PublishAssistant )
                              .AddCmd( new ServerListConditionSet( routingContext ).ClosePage )
                              .AddCmd( new StreamSiteConditionSet( routingContext ).PublishAssistant );
                // Only the builder-options command receives the signal type streamer registry,
                // while every other command gets only the routing context.
                routerCmdLevel.FindOrAddLevel( "Streaming",
                                               "Interrogate streaming components" )
                              .AddCmd( new BuilderCollectionConditionSet( routingContext ).ViewDialog )
                              .AddCmd( new BuilderOptionsConditionSet( routingContext, triggerTypeStreamerRegistry ).GenerateToolbar );
            }
        }
    }
}
