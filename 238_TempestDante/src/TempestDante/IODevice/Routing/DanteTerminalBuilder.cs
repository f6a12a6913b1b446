/*
 * For every integrated Dante device, builds a Dante terminal and registers it with the dynamic
 * ports registry under the imported protocol. It then passes the terminal to the connector once
 * for each routable type listed by routableTypes. All four collaborators are supplied through the
 * importing constructor and held for the life of the shared instance.
 */
namespace PRIRORA.TempestDante.IODevice.Routing
{
    using System.ComponentModel.Composition;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(DeviceComponentBuilder))]
    internal sealed class DanteTerminalBuilder : DeviceComponentBuilder
    {
        private readonly DynamicPortsRegistry portsRegistry;
        private readonly CommunicationsProtocol protocol;
        private readonly DiskHelperStubLoader routableTypes;
        private readonly RoutingEngine.AssistantLoaderRegistryTree routableConnector;

        [ImportingConstructor]
        private DanteTerminalBuilder(DynamicPortsRegistry portsRegistry, CommunicationsProtocol protocol, DiskHelperStubLoader routableTypes, RoutingEngine.AssistantLoaderRegistryTree routableConnector)
        {
            this.portsRegistry = portsRegistry;
            this.protocol = protocol;
            this.routableTypes = routableTypes;
            this.routableConnector = routableConnector;
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            // The base handling runs before the connections are built.
            base.HandleDeviceIntegrated(danteDeviceDriver);
            this.BuildConnections(danteDeviceDriver);
        }

        /// <summary>
        ///     Creates all of the required channel connections.
        /// </summary>
        /// <param name="danteDeviceDriver">The Dante device driver of the device to create the channel connections for.</param>
        private void BuildConnections(DanteDeviceDriver danteDeviceDriver)
        {
            var terminal = DanteConnectionFactory.BuildDanteTerminal(danteDeviceDriver);
            // Registration comes before the per-type calls, so each NavigateSolution call gets a
            // terminal already known to the ports registry. With no routable types, the terminal
            // is registered and nothing else happens.
            this.portsRegistry.Register(terminal, this.protocol);
            foreach (var routableType in this.routableTypes.CleanFormAndTestStream)
            {
                this.routableConnector.NavigateSolution(terminal, routableType);
            }
        }
    }
}
