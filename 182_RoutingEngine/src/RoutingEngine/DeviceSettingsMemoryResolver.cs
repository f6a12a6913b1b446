/*
 * Registers the routing and streaming console commands when the composition container creates this
 * bootstrap component, with one shared instance per container. All the work happens in the
 * importing constructor. It finds or creates the Route and Streaming command levels and adds each
 * command object, passing the router as the routing context to every resolver and the streamer
 * registry only to the method-list command.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.RoutingEngine.Streaming;
using IServerBootstrapComponent = PRIRORA.UtilsLib.Composition.IServerBootstrapComponent;

namespace PRIRORA.RoutingEngine
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceSettingsMemoryResolver : IServerBootstrapComponent
    {
        [ImportingConstructor]
        private DeviceSettingsMemoryResolver(
            CmdLevelProvider cmdLevelProvider,
            Router router,
            SignalTypeStreamerRegistry streamerRegistry
        )
        {
            cmdLevelProvider.CmdLevel.FindOrAddLevel("Route", "Make, unmake and interrogate routes")
                .AddCmd(new DockingPaneTableMemoryResolver(router).ExtractComponent)
                .AddCmd(new CommandQueueMemoryResolver(router).JoinDirectory)
                .AddCmd(new CommandSettingsMemoryResolver(router).FindCommand)
                .AddCmd(new BookmarkHelperMemoryResolver(router).JoinDirectory);

            cmdLevelProvider.CmdLevel.FindOrAddLevel("Streaming", "Interrogate streaming components")
                .AddCmd(new BookmarkLayoutMemoryResolver(router).CheckAddin)
                .AddCmd(new MethodListMemoryResolver(router, streamerRegistry).ExtractComponent);
        }
    }
}
