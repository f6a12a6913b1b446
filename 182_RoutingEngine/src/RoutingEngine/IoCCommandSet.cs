/*
 * Registers the routing engine's console commands when the component container creates this shared
 * bootstrap part. Its constructor takes the imported Router and SignalTypeStreamerRegistry, adds a
 * "ROUTER" level to the singleton command interpreter, and fills a "Route" and a "Streaming"
 * sublevel. Each command comes from the Cmd property of a helper object built around the router.
 */
namespace PRIRORA.RoutingEngine
{
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;
    using PRIRORA.RoutingEngine.Streaming;
    using UtilsLib.Platform.Composition;

    /// <summary>
    /// The shared policy gives one instance per container, so the constructor's registrations run
    /// once for that container.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class IoCCommandSet : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private IoCCommandSet(
            Router router,
            SignalTypeStreamerRegistry signalTypeStreamers)
        {
            CmdLevel routerLevel = new CmdLevel("ROUTER", "Routing engine commands");
            // The level is attached to the interpreter first and gets its sublevels afterwards;
            // each AddCmd returns a level, which is what lets the calls below chain.
            UtilsLib.Singleton<Interp>.Instance.AddCmd(routerLevel);

            routerLevel.FindOrAddLevel("Route", "Make, unmake and interrogate routes")
                    .AddCmd(new SelectionLayoutDirectoryManager(router).BatchBuildServer)
                    .AddCmd(new CommandHelperDirectoryManager(router).DetachPackage)
                    .AddCmd(new PluginHelperDirectoryManager(router.RoutingServer).ReplaceDomain)
                    .AddCmd(new NodeQueueDirectoryManager(router).PublishPartition)
                    .AddCmd(new RouteFileCommand(router).FileCommand);

            routerLevel.FindOrAddLevel("Streaming", "Interrogate streaming components")
                    .AddCmd(new StreamQueryInterpreter(router).StreamsCommand)
                    .AddCmd(new MethodResolverDirectoryManager(router, signalTypeStreamers).BatchBuildServer);
        }
    }
}
