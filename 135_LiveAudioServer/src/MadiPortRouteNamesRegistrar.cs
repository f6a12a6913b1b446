/*
 * Publishes routing names for a primary MADI port. It builds a RoutedDomainNamesServer over the
 * port connector's routable inputs and outputs, then registers each input as a routing source and
 * each output as a destination. MadiPortControllersConfigurator reaches this through the nested
 * PortController. RoutedDomainNamesContext supplies the port's identity for function IDs and
 * reports no slave servers.
 */
using System.Collections.Generic;
using System.Linq;

namespace LiveAudioServer
{
    internal static class MadiPortRouteNamesRegistrar
    {
        private static void RegisterRouteNames(PRIRORA.BulkIO.MainDspCorePrimaryMadiPortDriver portDriver)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(portDriver != null, "targetPortDriver is null");
            var context = new RoutedDomainNamesContext(portDriver);
            PRIRORA.BulkIO.MadiConnector connector = portDriver.MadiPortNetDomains.MadiConnector;
            PRIRORA.DspIO.RoutableDspCardInput[] inputs = connector.AllRoutableInputs;
            PRIRORA.DspIO.RoutableDspCardOutput[] outputs = connector.AllRoutableOutputs;
            // Named route points use index + 1, the same 1-based numbering the registration loops
            // below use.
            var server = new PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedDomainNamesServer(context, 
                inputs.Select((input, index) => PRIRORA.ConsoleRouting.NamedRoutePoint.BuildFromRoutable(input, index + 1)),
                outputs.Select((output, index) => PRIRORA.ConsoleRouting.NamedRoutePoint.BuildFromRoutable(output, index + 1)),
                null);
            int number = 1;
            foreach (PRIRORA.DspIO.RoutableDspCardInput input in inputs)
            {
                server.RegisterRoutingSource(input, number++);
            }

            // Restarts at 1, so inputs and outputs are numbered independently, as in the named
            // route points above.
            number = 1;
            foreach (PRIRORA.DspIO.RoutableDspCardOutput output in outputs)
            {
                server.RegisterRoutingDest(output, number++);
            }
        }

        public sealed class PortController : PRIRORA.BulkIO.GenericControl.IControlsMadiPorts
        {
            void PRIRORA.BulkIO.GenericControl.IControlsMadiPorts.ProcessPort(PRIRORA.BulkIO.MainDspCorePrimaryMadiPortDriver portDriver)
            {
                RegisterRouteNames(portDriver);
            }
        }

        private class RoutedDomainNamesContext : PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedDomainNamesServer.IContext
        {
            private readonly PRIRORA.NetworkTypes.AssignerRegularity regularity;
            private readonly int hostNumber;
            private readonly int portNumber;

            public RoutedDomainNamesContext(PRIRORA.BulkIO.MadiPortDriver madiPortDriver)
            {
                PRIRORA.UtilsLib.PriroraAssert.Assert(madiPortDriver != null, "madiPortDriver is null");
                regularity = madiPortDriver.Host.Regularity;
                // Host and port indices are stored 1-based for use in function IDs.
                hostNumber = madiPortDriver.Host.Index + 1;
                portNumber = madiPortDriver.IndexOnHost + 1;
            }

            IEnumerable<PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedDomainNamesServer> PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedDomainNamesServer.IContext.Slaves
            {
                get
                {
                    // An empty sequence, so this server never has slaves.
                    yield break;
                }
            }

            PRIRORA.NetworkTypes.FunctionId PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int number)
            {
                // For example, name "Input" with number 3, on host index 0 and port index 1, gives
                // FunctionId("Input 3", regularity, 1, 2).
                return new PRIRORA.NetworkTypes.FunctionId(name + " " + number, regularity, hostNumber, portNumber);
            }
        }
    }
}
