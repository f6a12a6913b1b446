/*
 * Registers names for every routable input and output of a main DSP core primary MADI port when
 * the exported controller processes that port. The controller passes the imported factory and the
 * port to a static helper. The helper builds a routed-domain-names server from the port's MADI
 * connector and registers each input as a routing source and each output as a routing destination.
 * The port context makes function ids that combine a name and number with the host's regularity
 * and the one-based host and port numbers, and it reports no slaves.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.NetworkTypes;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DspIO;
using PRIRORA.RoutingEngine.IO;

namespace LiveAudioServer
{
    internal static class MadiPortRoutedNames
    {
        private static void RegisterMadiPortRoutes(RoutedDomainNamesServer.Factory factory, MainDspCorePrimaryMadiPortDriver port)
        {
            var context =
                new MadiPortContext(port);
            var madiConnector = port.MadiPortNetDomains.MadiConnector;
            var all = madiConnector.AllRoutableInputs;
            var allRoutableOutputs = madiConnector.AllRoutableOutputs;
            // The named points use index+1, and the registration loops below count from 1 in the
            // same order, so point n and channel n refer to the same routable.
            var routedDomainNamesServer = factory.Build(context,
                all.Select((input, index) => NamedRoutePoint.BuildFromRoutable(input, index + 1)),
                allRoutableOutputs.Select((output, index) => NamedRoutePoint.BuildFromRoutable(output, index + 1)),
                null);
            int channelId = 1;
            foreach (RoutableDspCardInput input in all)
            {
                routedDomainNamesServer.RegisterRoutingSource(input, channelId++);
            }
            // Reset for the outputs, so input 1 and output 1 both get channel number 1.
            channelId = 1;
            foreach (RoutableDspCardOutput output in allRoutableOutputs)
            {
                routedDomainNamesServer.RegisterRoutingDest(output, channelId++);
            }
        }

        [Export(typeof (IControlsMadiPorts))]
        [PartCreationPolicy(CreationPolicy.Shared)]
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
                RegisterMadiPortRoutes(this.factory, port);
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
                // Both are one-based: a host at index 0 and a port at index 2 give host 1 and port
                // 3.
                hostNumber = port.Host.Index + 1;
                portNumber = port.IndexOnHost + 1;
            }

            IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
            {
                get 
                { 
                    // Yields an empty sequence: a MADI port server has no subordinate servers.
                    yield break; 
                }
            }

            FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int number)
            {
                // For example, name "In" with number 3 gives function name "In 3".
                return new FunctionId(name + " " + number, regularity,
                    hostNumber, portNumber);
            }
        }
    }
}
