/*
 * Re-routes each given Blacklight by resolving its local terminal, disconnecting the layout route
 * from it, and then connecting the terminal's MADI inputs and outputs through the route collector.
 * PartitionToken is a shared MEF part whose collaborators arrive through its private importing
 * constructor. RegistryTable supplies the routable inputs and outputs of the Blacklight's MADI
 * connectors, ordered by connector index. For each Blacklight the disconnect runs before the
 * connect, and one Blacklight is finished before the next begins.
 */
namespace Blacklight
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    using PRIRORA.Blacklight;
    using PRIRORA.BulkIO;
    using DspIO;
    using Utils;
    using PRIRORA.RoutingEngine;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class PartitionToken
    {
        private readonly LocalHostBlacklightConnectionFactory blacklightConnectionFactory;

        private readonly DeploymentServerLayout dspCoreDestinationRouteHelper;

        private readonly Resource layoutRoute;

        private readonly DialogStream routeCollector;

        [ImportingConstructor]
        private PartitionToken(
            LocalHostBlacklightConnectionFactory blacklightConnectionFactory,
            DeploymentServerLayout dspCoreDestinationRouteHelper,
            Resource layoutRoute,
            DialogStream routeCollector)
        {
            this.blacklightConnectionFactory = blacklightConnectionFactory;
            this.dspCoreDestinationRouteHelper = dspCoreDestinationRouteHelper;
            this.layoutRoute = layoutRoute;
            this.routeCollector = routeCollector;
        }

        /// <summary>
        /// An empty sequence does nothing; each Blacklight is disconnected and reconnected before
        /// the loop moves on.
        /// </summary>
        public void PrintStub(IEnumerable<PrimaryBlacklightPortDriver> blacklights)
        {
            foreach (var blacklight in blacklights)
            {
                this.DisconnectLayoutRoute(blacklight);
                this.ConnectRoutes(blacklight);
            }
        }

        private void DisconnectLayoutRoute(PrimaryBlacklightPortDriver blacklight)
        {
            // The terminal is looked up again in ConnectRoutes rather than shared between the two
            // steps.
            var terminal = this.blacklightConnectionFactory.GetLocalBlacklightTerminal(blacklight);

            this.dspCoreDestinationRouteHelper.DisconnectAspect(terminal, this.layoutRoute);
        }

        private void ConnectRoutes(PrimaryBlacklightPortDriver blacklight)
        {
            var terminal = this.blacklightConnectionFactory.GetLocalBlacklightTerminal(blacklight);

            // RegistryTable gets IDisposable from its base, so the using block disposes it after
            // both panes are enabled; its connector array is built once, so both calls see the
            // same ordering.
            using (var routingConnection = new RegistryTable(blacklight))
            {
                // Inputs go to SearchPartition and outputs to DeployIcon, each with the same
                // terminal.
                this.routeCollector.SearchPartition.EnablePane(terminal, routingConnection.DisableControl, 0);

                this.routeCollector.DeployIcon.EnablePane(terminal, routingConnection.GenerateClient, 0);
            }
        }
    }

    internal sealed class RegistryTable : StubInfoServerLayout
    {
        private readonly MadiConnector[] destinationMadis;

        public RegistryTable(PrimaryBlacklightPortDriver blacklight)
        {
            // ToArray takes the ordered connectors once at construction, so DisableControl and
            // GenerateClient do not re-query the port driver each time they are enumerated.
            this.destinationMadis = GetOrderedMadiConnectors(blacklight).ToArray();
        }

        /// <summary>
        /// Flattens inputs connector by connector in ascending index order, so all of connector 0's
        /// inputs come before connector 1's.
        /// </summary>
        public IEnumerable<GroupService> DisableControl { get { return this.destinationMadis.SelectMany(madi => madi.AllRoutableInputs); } }

        public IEnumerable<ActionEventArgs> GenerateClient
        {
            get { return this.destinationMadis.SelectMany(madi => madi.AllRoutableOutputs); }
        }

        private static IEnumerable<MadiConnector> GetOrderedMadiConnectors(PrimaryBlacklightPortDriver terminal)
        {
            // OrderBy is stable, so connectors with equal Index keep their net domain order.
            return terminal.BlacklightPortNetDomains.MadiPortsNetDomains.Select(connectorNetDomain => connectorNetDomain.MadiConnector).OrderBy(connector => connector.Index);
        }
    }
}
