/*
 * Registers the routing engine's console commands at server start-up. MEF exports the class as a
 * shared IServerBootstrapComponent and supplies the Router and streamer registry through the
 * importing constructor. The constructor adds a ROUTER level to the interpreter singleton and
 * attaches five commands under "Route" and two under "Streaming". Each command object is built
 * around the router, its RoutingServer or the registry, so its handler acts on those instances.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.RoutingEngine {
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AssemblyEventArgsSymbolSite : ServerBootstrapComponent {
        [ImportingConstructor]
        AssemblyEventArgsSymbolSite(Router router, SignalTypeStreamerRegistry streamerRegistry) {
            var level = new CmdLevel("ROUTER", "Routing engine commands");
            Singleton<Interp>.Instance.AddCmd(level);

            // The level is added to the interpreter before its sublevels and commands are
            // attached, which are chained one after another.
            level.FindOrAddLevel("Route", "Make, unmake and interrogate routes")
                .AddCmd(new QueueStreamSymbolSite(router).DisposeFunction)
                .AddCmd(new ConnectionEventArgsSymbolSite(router).ChangeCommand)
                .AddCmd(new VectorSiteSymbolSite(router.RoutingServer).SaveStream)
                .AddCmd(new StreamContextSymbolSite(router).ConnectPane)
                .AddCmd(new AssistantOptionsSymbolSite(router).SaveStream);
            level.FindOrAddLevel("Streaming", "Interrogate streaming components")
                .AddCmd(new AddinSymbolSite(router).UnregisterXmlFile)
                .AddCmd(new MemoryStreamSymbolSite(router, streamerRegistry).DisposeFunction);
        }
    }
}
