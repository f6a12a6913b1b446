/*
 * A shared server bootstrap component whose behaviour comes wholly from InitComponentImporter over
 * IDanteRoutingInitComponent parts; it adds no members.
 */
namespace PRIRORA.DanteRouting
{
    using PRIRORA.DanteRouting;
    using PRIRORA.UtilsLib.Composition;
    using System.ComponentModel.Composition;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class DanteRoutingBootstrapper : InitComponentImporter<IDanteRoutingInitComponent>, IServerBootstrapComponent
    {
    }

}
