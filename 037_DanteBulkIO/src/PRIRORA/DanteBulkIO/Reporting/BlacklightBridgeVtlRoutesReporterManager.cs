/*
 * Builds one routes reporter for each port of the Flexible assigner regularity. Each reporter gets
 * that port's address provider and the same route database. The array is sized by NumRegulars, and
 * each port from AllRegulars is placed at the slot that ToIndex gives it. The lookup method
 * converts a port number through the same ToIndex mapping, so storing and fetching agree only
 * while that mapping returns the same slot for a port.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteBulkIO.Reporting
{
    /// <summary>
    /// With the Shared creation policy, every importer in a container gets this same instance and
    /// so the same reporter array.
    /// </summary>
    [
        Export, PartCreationPolicy(
                    CreationPolicy.Shared)]
    public class
        BlacklightBridgeVtlRoutesReporterManager
    {
        readonly
            BlacklightBridgeVtlRoutesReporter[]
            reporters;

        [
            ImportingConstructor]    
        public
            BlacklightBridgeVtlRoutesReporterManager(
            IProvidesBlacklightBridgeVtlAddresses
                blacklightBridgeVtlsAddressesProvider,
            RouteDatabase
                routeDatabase)
        {
            // The provider is called for each port in the loop below, so it has to be non-null.
            PriroraAssert
                .Assert(
                    blacklightBridgeVtlsAddressesProvider
                    !=
                    null);
            // Slots start as null. A slot is filled only if ToIndex maps some port from
            // AllRegulars to it.
            this
                .reporters
                =
                new
                    BlacklightBridgeVtlRoutesReporter[
                        AssignerRegularityHelper
                            .NumRegulars(
                                AssignerRegularity
                                    .Flexible)];

            foreach
                (int
                  portNumber

                 in
                 AssignerRegularityHelper
                     .AllRegulars(
                         AssignerRegularity
                             .Flexible))
            {
                // If two ports mapped to the same index, the later reporter would overwrite the
                // earlier one.
                this
                        .reporters[
                            AssignerRegularityHelper
                                .ToIndex(
                                    AssignerRegularity
                                        .Flexible,
                                    portNumber)]
                    =
                    new
                        BlacklightBridgeVtlRoutesReporter(
                            blacklightBridgeVtlsAddressesProvider
                                .GetBlacklightBridgeVtlsAddressProvider(
                                    portNumber),
                            routeDatabase);
            }
        }

        public
            BlacklightBridgeVtlRoutesReporter
            GetBlacklightBridgeVtlRoutesReporter
            (int
             portNumber)
        {
            // These two asserts keep the index inside the array's range. The index is worked out
            // again for each assert and for the array access.
            PriroraAssert
                .Assert(
                    AssignerRegularityHelper
                        .ToIndex(
                            AssignerRegularity
                                .Flexible,
                            portNumber)
                    >=
                    0);
            PriroraAssert
                .Assert(
                    AssignerRegularityHelper
                        .ToIndex(
                            AssignerRegularity
                                .Flexible,
                            portNumber)
                    <
                    this
                        .reporters
                        .Length);
            // The value can be null if this port's slot was never filled in the constructor.
            return
                this
                    .reporters[
                        AssignerRegularityHelper
                            .ToIndex(
                                AssignerRegularity
                                    .Flexible,
                                portNumber)];
        }
    }
}
