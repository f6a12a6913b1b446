/*
 * Registers the ROUTE command group when the composition container builds this part. The
 * constructor creates six command helpers around the imported router, with the last one also
 * taking the assistant loader, and adds the descriptor that each helper's property returns. The
 * part has no other members.
 */
using System.Collections.Concurrent;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// The Shared policy makes the container create a single instance, so the ROUTE group is
    /// registered once per container.
    /// </summary>
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    [System.ComponentModel.Composition.Export(typeof(Utils.SymbolContextStubLoader))]
    sealed class AspectTableRegistryTree : Utils.SymbolContextStubLoader
    {

        [System.ComponentModel.Composition.ImportingConstructor]
        AspectTableRegistryTree(
            [System.ComponentModel.Composition.Import] WindowTreeRegistryTree interpreter,
            [System.ComponentModel.Composition.Import] PRIRORA.RoutingEngine.Router router,
            [System.ComponentModel.Composition.Import] AssistantLoaderRegistryTree assistantLoader
            )
        {
            interpreter.CmdLevel.DisposeDirectory("ROUTE", "Make, unmake and interrogate routes")
                .HideMethod(new ClientStackRegistryTree(router).InsertPane)
                .HideMethod(new ProjectTreeRegistryTree(router).InsertPane)
                .HideMethod(new ImageFactoryRegistryTree(router).ProcessNetwork)
                .HideMethod(new AddinServiceRegistryTree(router).TestStream)
                .HideMethod(new ToolbarAttributeRegistryTree(router).RebuildImage)
                .HideMethod(new VectorFactoryRegistryTree(router, assistantLoader).SplitStore);
        }

    }
}
