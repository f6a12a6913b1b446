/*
 * Adds the routing engine's console commands when the composition container creates this part. The
 * part is shared, and its private importing constructor receives the Router and the streamer
 * registry. The constructor adds a ROUTER level to the shared interpreter, then fills a Route
 * sublevel and a Streaming sublevel with commands, each command object built over the router.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.RoutingEngine
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class RouterConsoleBootstrap : ServerBootstrapComponent
    {
        /// <summary>
        /// Only the composition container calls this constructor, supplying both imports; command
        /// registration happens here rather than in a separate start method.
        /// </summary>
        [ImportingConstructor]
        private RouterConsoleBootstrap(Router router, SignalTypeStreamerRegistry streamerRegistry)
        {
            var routerLevel = new CmdLevel("ROUTER", "Routing engine commands");
            // The level is registered first and filled afterwards, and the sublevels are added to
            // this same object.
            Singleton<Interp>.Instance.AddCmd(routerLevel);
            // Each AddCmd call returns a value that takes the next AddCmd, so the whole list is
            // added in one chained expression.
            routerLevel.FindOrAddLevel("Route", "Make, unmake and interrogate routes")
                .AddCmd(new MakeRouteCommand(router)
                    .Command)
                .AddCmd(new CommandHelperDirectoryManager(router)
                    .DetachPackage)
                .AddCmd(new RouteUnmakeCommand(router.RoutingServer)
                    .Command)
                .AddCmd(new TemplateDictionaryOutlineAttribute(router)
                    .DetachDirectory)
                .AddCmd(new RouteFileCommand(router)
                    .Command);
            // The streamer registry is used only by this last command.
            routerLevel.FindOrAddLevel("Streaming", "Interrogate streaming components")
                .AddCmd(new ResourceConverterOutlineAttribute(router)
                    .ReduceOptions)
                .AddCmd(new SignalTypeStreamerRegistryCmd(router, streamerRegistry)
                    .Command);
        }
    }
}
