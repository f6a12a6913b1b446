/*
 * Registers the router's diagnostic commands as MEF composes this bootstrap component. The
 * importing constructor receives the shared CmdLevelProvider, the Router and the streamer
 * registry. It then finds or creates the Route and Streaming sub-levels under ROUTER and chains
 * AddCmd calls, so each command wrapper is built once around the router.
 */
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine
{   
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    sealed class RouterDiagnosticsBootstrap : IServerBootstrapComponent
    {
        /// <summary>
        /// All registration happens here, and the class body holds nothing else. Because the part
        /// is Shared, a container builds it once, and FindOrAddLevel reuses a Route or Streaming
        /// level that already exists.
        /// </summary>
        [ImportingConstructor]
        RouterDiagnosticsBootstrap(CmdLevelProvider cmdLevelProvider,
                              Router router,
                              SignalTypeStreamerRegistry streamerRegistry)
        {
            //adding Route cmdlevel commands
            cmdLevelProvider.CmdLevel.FindOrAddLevel("Route", "Make, unmake and interrogate routes")
                          .AddCmd(new ConditionInfoActivityService(router).CloseStub)
                          .AddCmd(new ConditionFactoryActivityService(router).ClonePane)
                          .AddCmd(new StreamQueueActivityService(router).BuildBitmap)
                          .AddCmd(new RouteFileCommand(router).Command);

            //adding Streaming cmdlevel commands
            cmdLevelProvider.CmdLevel.FindOrAddLevel("Streaming", "Interrogate streaming components")
                          .AddCmd(new StreamQueryCommand(router).Command)
                          .AddCmd(new XmlFileInfoActivityService(router, streamerRegistry).CloseStub);
        }
    }
}
