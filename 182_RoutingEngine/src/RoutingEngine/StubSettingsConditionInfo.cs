/*
 * Registered through MEF as one shared IServerBootstrapComponent. Its importing constructor
 * receives the command provider, the router and the streamer registry, and adds commands to a
 * "Route" level and a "Streaming" level of the command tree. Each command object is created from
 * the router, and the streaming query also receives the streamer registry.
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
    internal sealed class StubSettingsConditionInfo : IServerBootstrapComponent
    {
        [ImportingConstructor]
        private StubSettingsConditionInfo(CmdLevelProvider cmdProvider, Router router, SignalTypeStreamerRegistry streamerRegistry)
        {
            // AddCmd returns the level, which allows the chaining; commands are added in the order
            // written.
            cmdProvider.CmdLevel.FindOrAddLevel("Route", "Make, unmake and interrogate routes")
                                .AddCmd(new ControlOptionsConditionInfo(router).CheckMenu)
                                .AddCmd(new DiskResolverConditionInfo(router).DisconnectNetwork)
                                .AddCmd(new ControlSiteConditionInfo(router).ListBuilder)
                                .AddCmd(new ControlConditionInfo(router).DisconnectNetwork);

            cmdProvider.CmdLevel.FindOrAddLevel("Streaming", "Interrogate streaming components")
                                .AddCmd(new BookmarkSettingsConditionInfo(router).ClosePage)
                                .AddCmd(new FunctionQueueConditionInfo(router, streamerRegistry).CheckMenu);
        }
    }
}
