/*
 * A shared MEF export whose importing constructor passes the imported Client and routing context
 * to RehearsalEnvironment.DetachMethod once, when the container creates it.
 */
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib.Composition;
using System.ComponentModel.Composition;

namespace RehearseMode
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    class ServerConverterBuilderType : IServerBootstrapComponent
    {
        [ImportingConstructor]
        private ServerConverterBuilderType([Import] Client client, [Import] PRIRORA.RoutingEngine.IRoutingContext routingContext)
        {
            RehearsalEnvironment.DetachMethod(client, routingContext);
        }
    }
}
