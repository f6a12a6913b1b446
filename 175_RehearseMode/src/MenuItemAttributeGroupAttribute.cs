/*
 * Shared MEF export whose only effect is passing the imported Client and routing context to
 * RehearsalEnvironment.ShowTreeNode when the container creates it.
 */
namespace RehearseMode
{
    using System.ComponentModel.Composition;
    using PRIRORA.RehearseMode;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal class MenuItemAttributeGroupAttribute : PRIRORA.UtilsLib.Composition.ServerBootstrapComponent
    {
        /// <summary>
        /// MEF can call this private constructor because it is marked ImportingConstructor.
        /// </summary>
        [ImportingConstructor]
        private MenuItemAttributeGroupAttribute([Import] Client client, [Import] PRIRORA.RoutingEngine.IRoutingContext routingContext)
        {
            RehearsalEnvironment.ShowTreeNode(client, routingContext);
        }
    }
}
