/*
 * Publishes routing names for each MADI port it is handed: a shared MEF export receives ports
 * through ProcessPort, and RegisterPort builds a naming server from the port's connector,
 * registering every routable input as a source and every output as a destination. PortContext
 * supplies the server with the host's regularity and one-based host and port numbers for function
 * ids, and reports no slave servers.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DspIO;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    static class MadiPortRoutingSetup
    {
        static void RegisterPort(RoutedDomainNamesServer.Factory factory, MainDspCorePrimaryMadiPortDriver port)
        {
            var context = new PortContext(port);
            MadiConnector connector = port.MadiPortNetDomains.MadiConnector;
            RoutableDspCardInput[] inputs = connector.AllRoutableInputs;
            RoutableDspCardOutput[] outputs = connector.AllRoutableOutputs;

            // Select's index overload passes zero-based positions, and the builders add one so
            // named points start at 1, matching the registration numbers below.
            var server = factory.Build(context,
                inputs.Select(BuildInputPoint),
                outputs.Select(BuildOutputPoint));

            int number = 1;

            foreach (RoutableDspCardInput input in inputs)
            {
                server.RegisterRoutingSource(input, number++);
            }

            // Reset so destinations are numbered from 1 independently of sources; 64 inputs and 64
            // outputs both run 1 to 64.
            number = 1;

            foreach (RoutableDspCardOutput output in outputs)
            {
                server.RegisterRoutingDest(output, number++);
            }
        }

        static NamedRoutePoint BuildInputPoint(RoutableDspCardInput input, int index) => NamedRoutePoint.BuildFromRoutable(input, index + 1);

        static NamedRoutePoint BuildOutputPoint(RoutableDspCardOutput output, int index) => NamedRoutePoint.BuildFromRoutable(output, index + 1);

        /// <summary>
        /// Shared creation policy gives one exporter instance per container.
        /// </summary>
        [Export(typeof(IControlsMadiPorts))]
        [PartCreationPolicy(CreationPolicy.Shared)]
        sealed class MadiPortRoutingExporter : IControlsMadiPorts
        {
            readonly RoutedDomainNamesServer.Factory factory;

            [ImportingConstructor]
            MadiPortRoutingExporter([Import] RoutedDomainNamesServer.Factory factory) => this.factory = factory;

            void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver port) => RegisterPort(factory, port);
        }

        class PortContext : RoutedDomainNamesServer.IContext
        {
            readonly AssignerRegularity regularity;
            readonly int hostNumber;
            readonly int portNumber;

            public PortContext(MadiPortDriver port)
            {
                regularity = port.Host.Regularity;
                // Indexes plus one, so host index 0 and port index 2 give host 1, port 3.
                hostNumber = port.Host.Index + 1;
                portNumber = port.IndexOnHost + 1;
            }

            IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
            {
                get
                {
                    // An empty sequence, so this context reports no slaves.
                    yield break;
                }
            }

            /// <summary>
            /// Name and number join with a space, so "Input" and 5 give "Input 5", tagged with this
            /// port's regularity and numbers.
            /// </summary>
            FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int number) => new FunctionId($"{name} {number}", regularity, hostNumber, portNumber);
        }
    }
}
