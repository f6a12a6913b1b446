/*
 * Registers the routing engine's terminal commands when the composition container builds this
 * shared bootstrap component. The constructor adds a ROUTER level with Route and Streaming
 * sublevels and attaches commands from the command classes to them.
 */
#nullable enable

namespace PRIRORA.RoutingEngine;

using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

[Export(typeof(IServerBootstrapComponent))]
[PartCreationPolicy(CreationPolicy.Shared)]
internal sealed class PathTreeActivityQueue : ServerBootstrapComponent {
    /// <summary>
    /// MEF can call this private constructor, and the Shared policy gives one instance per
    /// container, so the commands are added once per container.
    /// </summary>
    [ImportingConstructor]
    private PathTreeActivityQueue([NotNull] Router queryHeader, [NotNull] SignalTypeStreamerRegistry currentKeywords)
    {
        var routerLevel = new CmdLevel("ROUTER", "Routing engine commands");
        Singleton<Interp>.Instance.AddCmd(routerLevel);

        var routesLevel = routerLevel.FindOrAddLevel("Route", "Make, unmake and interrogate routes");
        routesLevel.AddCmd(new DiskTokenActivityQueue(queryHeader).ChangeVector)
                   .AddCmd(new DirectoryDesignerActivityQueue(queryHeader).ClosePartition)
                   .AddCmd(new OutlineDesignerActivityQueue(queryHeader.RoutingServer).FindStore)
                   .AddCmd(new AddinActivityQueue(queryHeader).ClearView)
                   .AddCmd(new XmlFileEditorActivityQueue(queryHeader).FindStore);

        //  Streaming commands
        var streamingLevel = routerLevel.FindOrAddLevel("Streaming", "Interrogate streaming components");
        // Only the streaming info command also receives the signal-type streamer registry.
        streamingLevel.AddCmd(new AssemblyLoaderActivityQueue(queryHeader).AllocateImage)
                      .AddCmd(new OutlineInfoActivityQueue(queryHeader, currentKeywords).JoinCommand);
    }
}
