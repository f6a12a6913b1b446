/*
 * Publishes routing source and destination names for each primary MADI port handed to the shared
 * MadiPortController. RegisterPort builds a names server from the port's connector, giving every
 * routable input and output a 1-based number, and then registers each routable with that same
 * number, so both numberings depend on the same enumeration order. MadiPortContext supplies
 * function ids that combine a name and number with the port host's regularity and the 1-based host
 * and port numbers, and it reports no slave servers.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace LiveAudioServer
{
    internal static class MadiPortRoutedDomainNames
    {
        [PartCreationPolicy(CreationPolicy.Shared)]
        [Export(typeof(IControlsMadiPorts))]
        private sealed class MadiPortController : IControlsMadiPorts
        {
            private readonly RoutedDomainNamesServer.Factory factory;

            [ImportingConstructor]
            private MadiPortController([Import] RoutedDomainNamesServer.Factory factory)
            {
                this.factory = factory;
            }

            void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver port)
            {
                RegisterPort(factory, port);
            }
        }

        private static void RegisterPort(
            RoutedDomainNamesServer.Factory factory,
            MainDspCorePrimaryMadiPortDriver port)
        {
            var adapter = new MadiPortContext(port);
            var cfg = port.MadiPortNetDomains.MadiConnector;
            var source = cfg.AllRoutableInputs;
            var dest = cfg.AllRoutableOutputs;
            // Each route point is numbered as its 0-based position plus one, which matches the
            // counters below. Those counters restart at 1 for destinations.
            var client =
                factory.Build(
                    adapter,
                    source.Select((routable, index) =>
                        NamedRoutePoint.BuildFromRoutable(routable, index + 1)),
                    dest.Select((routable, index) =>
                        NamedRoutePoint.BuildFromRoutable(routable, index + 1)),
                    null);
            var num = 1;
            foreach (var routable in source)
            {
                client.RegisterRoutingSource(routable, num++);
            }
            num = 1;
            foreach (var routable in dest)
            {
                client.RegisterRoutingDest(routable, num++);
            }
        }

        private class MadiPortContext : RoutedDomainNamesServer.IContext
        {
            private readonly AssignerRegularity regularity;
            private readonly int hostNumber;
            private readonly int portNumber;

            public MadiPortContext(MadiPortDriver port)
            {
                regularity = port.Host.Regularity;
                // Both zero-based indexes become 1-based here, so a port with host index 0 and
                // index on host 1 yields host 1, port 2.
                hostNumber = port.Host.Index + 1;
                portNumber = port.IndexOnHost + 1;
            }

            IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
            {
                get
                {
                    yield break;
                }
            }

            FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int number)
            {
                // For example, name "In" and number 3 on that port give the function id "In 3"
                // with host number 1 and port number 2.
                return new FunctionId(name + " " + number, regularity,
                    hostNumber, portNumber);
            }
        }
    }
}
