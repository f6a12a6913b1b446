/*
 * Builds a "ROUTER" command level and adds it to the shared command interpreter. It then fills a
 * "Route" sublevel and a "Streaming" sublevel with commands. Each command is read from a helper
 * object built over the same routing context. All of this work runs inside the importing
 * constructor, when the composition container creates this bootstrap part.
 */
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// The Shared creation policy makes a container build one instance, so the command tree is
    /// registered once for each container.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class MenuOptionsMethodTree : ServerBootstrapComponent
    {
        [ImportingConstructor]
        MenuOptionsMethodTree(
            IRoutingContext context,
            SignalTypeStreamerRegistry streamerRegistry)
        {
            var rootRoutingLevel = new CmdLevel("ROUTER", "Routing engine commands");

            // The root level is added to the interpreter before its sublevels are filled in.
            Singleton<Interp>.Instance.AddCmd(rootRoutingLevel);

            // FindOrAddLevel returns the sublevel, and the chained AddCmd calls each take a Cmd
            // read from a property of a newly built helper.
            rootRoutingLevel
                .FindOrAddLevel("Route", "Make, unmake and interrogate routes")
                    .AddCmd(new DialogTreeMethodTree(context).AllocateBookmark)
                    .AddCmd(new CommandLoaderMethodTree(context).OrderToolbar)
                    .AddCmd(new ReferenceDesignerMethodTree(context).PublishLine)
                    .AddCmd(new DatabaseSerializerMethodTree(context).CleanClient)
                    .AddCmd(new ResourceSettingsMethodTree(context).PublishLine);

            rootRoutingLevel
                .FindOrAddLevel("Streaming", "Interrogate streaming components")
                .AddCmd(new WindowAttributeMethodTree(context).ListStream)
                .AddCmd(new AssistantInvokerMethodTree(context, streamerRegistry).AllocateBookmark);
        }
    }
}
