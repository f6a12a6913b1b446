using System.ComponentModel.Composition;
using PRIRORA.RehearseMode;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib.Composition;

namespace RehearseMode {
    /// <summary>
    /// Exports a bootstrap component that hosts the RehearseMode module in
    /// the server.
    /// </summary>
    [PartCreationPolicyAttribute(CreationPolicy.Shared)]
    [Export]
    class ImageConverterConditionInfo : IServerBootstrapComponent {
        /// <summary>
        /// MEF creates this part once (Shared) when it is composed; the importing constructor
        /// receives the client and routing context from the container.
        /// </summary>
        [ImportingConstructor]
        private ImageConverterConditionInfo([Import] Client client, [Import] IRoutingContext routingContext) {
            // Hosting happens as a side effect of construction, so the module starts as soon as
            // the bootstrap part is composed.
            RehearsalEnvironment.CheckMenu(client, routingContext);
        }
    }
}
