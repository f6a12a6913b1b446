/*
 * Registers each primary MADI port's DSP card inputs and outputs with a routed-domain names
 * server. The shared exported part receives ports through ProcessPort and passes each one, with
 * its imported factory, to RegisterMadiPort. That method builds a per-port context and builds the
 * server from 1-based named route points. It then registers the same inputs and outputs as routing
 * sources and destinations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.JalveVik.AudioServer;

namespace LiveAudioServer
{
    internal static class AssemblyDictionaryActivityService
    {
        private static void RegisterMadiPort(RoutedDomainNamesServer.Factory factory, MainDspCorePrimaryMadiPortDriver port)
        {
            var context = new SymbolResolverActivityService(port);
            var connector = port.MadiPortNetDomains.MadiConnector;
            RoutableDspCardInput[] allRoutableInputs = connector.AllRoutableInputs;
            RoutableDspCardOutput[] allRoutableOutputs = connector.AllRoutableOutputs;

            // Names are numbered from 1 by position, so the third input becomes point 3. The
            // registration loops below count the same way, so names and registered numbers line
            // up.
            var server = factory.Build(context, allRoutableInputs.Select((input, index) => NamedRoutePoint.BuildFromRoutable(input, index + 1)),
                allRoutableOutputs.Select((output, index) => NamedRoutePoint.BuildFromRoutable(output, index + 1)), null);

            int num = 1;
            foreach (RoutableDspCardInput input in allRoutableInputs)
                server.RegisterRoutingSource(input, num++);

            // Resets the counter so destinations are numbered from 1 again, whatever the number of
            // sources.
            num = 1;
            foreach (RoutableDspCardOutput output in allRoutableOutputs)
                server.RegisterRoutingDest(output, num++);
        }

        [PartCreationPolicy(CreationPolicy.Shared)]
        [Export(typeof(IControlsMadiPorts))]
        private sealed class XmlFileSettingsActivityService : IControlsMadiPorts
        {
            private readonly RoutedDomainNamesServer.Factory factory;

            [ImportingConstructor]
            private XmlFileSettingsActivityService([Import] RoutedDomainNamesServer.Factory factory)
            {
                this.factory = factory;
            }

            void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver port)
            {
                RegisterMadiPort(this.factory, port);
            }
        }

        private class SymbolResolverActivityService : RoutedDomainNamesServer.IContext
        {
            private readonly AssignerRegularity regularity;
            private readonly int hostNumber;
            private readonly int portNumber;

            /// <summary>
            /// Host and port indices are stored 1-based, so host index 0 and port index 2 give host
            /// 1 and port 3 in every function id.
            /// </summary>
            public SymbolResolverActivityService(MadiPortDriver port)
            {
                regularity = port.Host.Regularity;
                hostNumber = port.Host.Index + 1;
                portNumber = port.IndexOnHost + 1;

            }

            IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
            {
                // There are no slave servers, so this sequence is always empty.
                get { yield break; }
            }

            FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int number)
            {
                // The id name is the given name, a space, then the number. It also carries the
                // host's regularity and the 1-based host and port numbers.
                return new FunctionId(name + @" " + number, regularity, hostNumber, portNumber);
            }
        }
    }
}
