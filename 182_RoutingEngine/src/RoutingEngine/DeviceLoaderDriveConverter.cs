/*
 * Registers the routing engine's console commands at startup. A shared MEF bootstrap part receives
 * the router and the streamer registry through its constructor. It adds a top-level ROUTER level
 * to the interpreter singleton and fills two sublevels, Route and Streaming, with commands taken
 * from small converter objects built around the router.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// A shared creation policy gives one instance per container, so these commands are registered
    /// only once per container.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceLoaderDriveConverter : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private DeviceLoaderDriveConverter(Router router, SignalTypeStreamerRegistry streamerRegistry)
        {
            var routerCommands = new CmdLevel("ROUTER", "Routing engine commands");

            Singleton<Interp>.Instance.AddCmd(routerCommands);

            // The chained calls work because FindOrAddLevel returns the sublevel and each AddCmd
            // returns something that accepts the next AddCmd.
            routerCommands.FindOrAddLevel("Route", "Make, unmake and interrogate routes")
                .AddCmd(new ReferenceResolverDriveConverter(router).QuoteActivity)
                .AddCmd(new StreamAttributeDriveConverter(router).BatchBuildEmulator)
                .AddCmd(new ActivityTypeDriveConverter(router.RoutingServer).AddCommand)
                .AddCmd(new MenuItemDesignerDriveConverter(router).ReplacePage)
                .AddCmd(new FileTypeDriveConverter(router).AddCommand);

            routerCommands.FindOrAddLevel("Streaming", "Interrogate streaming components")
                .AddCmd(new VectorDictionaryDriveConverter(router).CopyCondition)
                .AddCmd(new ReferenceStreamDriveConverter(router, streamerRegistry).DisposeGroup);
        }
    }
}
