/*
 * Builds the ROUTER command tree when the composition container creates this part. Because the
 * class is exported as a shared IServerBootstrapComponent, the container makes a single instance,
 * and its importing constructor receives the Router and streamer registry. The constructor adds
 * the ROUTER level to the interpreter singleton, then fills a Route sublevel and a Streaming
 * sublevel with commands taken from helper objects that wrap the same Router.
 */
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;

namespace PRIRORA.RoutingEngine
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class FormSerializerEditorSerializer
        : ServerBootstrapComponent
    {
        /// <summary>
        /// The container can call this constructor even though it is private; no other code can
        /// construct the class.
        /// </summary>
        [ImportingConstructor]
        private FormSerializerEditorSerializer(
            Router routingEngine,
            SignalTypeStreamerRegistry signalTypeStreamerRegistry)
        {
            var routerLevel
                = new CmdLevel(
                    "ROUTER",
                    "Routing engine commands");

            Singleton<Interp>.Instance.AddCmd(routerLevel);

            // FindOrAddLevel returns the sublevel and each AddCmd returns something that accepts
            // another AddCmd, so all five route commands hang off the same level.
            routerLevel.FindOrAddLevel("Route", "Make, unmake and interrogate routes")
                .AddCmd(
                    new MenuStackEditorSerializer(routingEngine)
                        .GenerateAssembly)
                .AddCmd(
                    new ContextResolverEditorSerializer(routingEngine)
                        .ViewServer)
                .AddCmd(
                    new DirectoryTokenEditorSerializer(routingEngine.RoutingServer)
                        .ReplaceBuilder)
                .AddCmd(
                    new EditorEventArgsEditorSerializer(routingEngine)
                        .OrderTreeNode)
                .AddCmd(
                    new ActivityLoaderEditorSerializer(routingEngine)
                        .ReplaceBuilder);

            // Only the streamer-based command also gets the signal type registry; the stream query
            // command needs the Router alone.
            routerLevel.FindOrAddLevel("Streaming", "Interrogate streaming components")
                .AddCmd(
                    new TemplateStackEditorSerializer(routingEngine)
                        .SelectProject)
                .AddCmd(
                    new OutlineSerializerEditorSerializer(
                        routingEngine, signalTypeStreamerRegistry)
                        .GenerateAssembly);
        }
    }
}
