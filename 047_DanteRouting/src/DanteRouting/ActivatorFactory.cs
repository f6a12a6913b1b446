using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Exports <see cref="IServerBootstrapComponent"/>, that is capable of initializing the Dante router.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ActivatorFactory : InitComponentImporter<IDanteRoutingInitComponent>, IServerBootstrapComponent
    {
    }
}
