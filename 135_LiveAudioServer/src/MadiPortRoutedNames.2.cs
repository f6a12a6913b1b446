/*
 * Registers named routing points for each primary MADI port handed to the shared MEF controller.
 * For each port it builds a names server from the factory, using a context tied to the port's host
 * and position. It passes every routable input and output as a named point numbered from 1. It
 * then registers each input as a routing source and each output as a routing destination, using
 * the same 1-based numbers. The context reports no slave servers. It builds function IDs from the
 * name and number plus the host's regularity and the 1-based host and port indices.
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
using PRIRORA.RoutingEngine.IO;

namespace LiveAudioServer
{

    internal static class MadiPortRoutedNames
    {
        private static void RegisterPort(RoutedDomainNamesServer.Factory factory, MainDspCorePrimaryMadiPortDriver port)
        {
            var context = new MadiPortContext(port);           

            var madiConnector = port.MadiPortNetDomains.MadiConnector;
            var inputs = madiConnector.AllRoutableInputs;
            var outputs = madiConnector.AllRoutableOutputs;

            // Inputs and outputs are numbered independently from 1, so the first input and the
            // first output both get number 1. This matches the registration loops below.
            var namesServer = factory.Build(
                context,
                inputs.Select((input, index) => NamedRoutePoint.BuildFromRoutable(input, index + 1)),
                outputs.Select((output, index) => NamedRoutePoint.BuildFromRoutable(output, index + 1)),
                null);

            var number = 1;
            foreach (var input in inputs)
                namesServer.RegisterRoutingSource(input, number++);

            number = 1;
            foreach (var output in outputs)
                namesServer.RegisterRoutingDest(output, number++);
        }

        #region Inner Classes

        [Export(typeof(IControlsMadiPorts))]
        [PartCreationPolicy(CreationPolicy.Shared)]
        private sealed class MadiPortsController : IControlsMadiPorts
        {
            private readonly RoutedDomainNamesServer.Factory factory;
            
            [ImportingConstructor]
            private MadiPortsController([Import] RoutedDomainNamesServer.Factory factory)
            {
                this.factory = factory;
            }

            void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver port)
            {
                MadiPortRoutedNames.RegisterPort(this.factory, port);
            }
        }
        
        private class MadiPortContext : RoutedDomainNamesServer.IContext
        {
            private readonly AssignerRegularity regularity;
            private readonly Int32 hostNumber;
            private readonly Int32 portNumber;

            public MadiPortContext(MadiPortDriver port)
            {
                regularity = port.Host.Regularity;
                // Stored 1-based: host index 0 and port index 2 give host 1 and port 3 in every
                // function ID.
                hostNumber = port.Host.Index + 1;
                portNumber = port.IndexOnHost + 1;
            }

            IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
            {
                get
                {
                    // An iterator that yields nothing, so a port context never reports slave names
                    // servers.
                    yield break;
                }
            }

            FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int number)
            {
                // The number is appended after a space, e.g. name "In" with number 4 gives "In 4".
                return new FunctionId(name + " " + number, this.regularity, this.hostNumber, this.portNumber);
            }
        };      
  
        #endregion
    }
}
