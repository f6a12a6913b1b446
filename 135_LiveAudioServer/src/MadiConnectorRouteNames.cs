namespace LiveAudioServer
{
    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.ConsoleRouting;
    using PRIRORA.ConsoleRouting.RemoteClientSupport;
    using PRIRORA.DspIO;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Provides an implementation of the <see cref="IControlsMadiPorts" /> interface, for registering all MADI input and
    /// output connector routing sources and destinations.
    /// </summary>
    internal static class MadiConnectorRouteNames
    {
        /// <summary>Method which handles the process port actions.</summary>
        /// <param name="targetPortDriver">The target port driver instance.</param>
        private static void RegisterRouteNames(MainDspCorePrimaryMadiPortDriver targetPortDriver)
        {
            // Runs once per MADI port driver, so each port gets its own routing context and names
            // server.
            PriroraAssert.Assert(targetPortDriver != null, "targetPortDriver is null");

            RoutingContext namedRouteContext = 
                new RoutingContext(targetPortDriver);

            MadiConnector         madiConnect =
                targetPortDriver.MadiPortNetDomains.MadiConnector;
            RoutableDspCardInput[]  routableDspCardInputs =
                madiConnect.AllRoutableInputs;
            RoutableDspCardOutput[] routableDspCardOutputs =
                madiConnect.AllRoutableOutputs;

            // Names are built from one-based positions, so the first input is named with index 1,
            // not 0.
            var routedDomainNamesServer =
                new RoutedDomainNamesServer(namedRouteContext,
                                            routableDspCardInputs.Select((input, index) => NamedRoutePoint.BuildFromRoutable(input, index + 1)),
                                            routableDspCardOutputs.Select((output, index) => NamedRoutePoint.BuildFromRoutable(output, index + 1)));

            // The counter restarts at 1 for sources and again for destinations, keeping each
            // registration number aligned with the index used when its name was built.
            int next = 1;
            foreach (RoutableDspCardInput routableInput in routableDspCardInputs)
                routedDomainNamesServer.RegisterRoutingSource(routableInput, next++);

            // Outputs are numbered independently of inputs, so the first output is also 1.
            next = 1;
            foreach (RoutableDspCardOutput routableOutput in routableDspCardOutputs)
                routedDomainNamesServer.RegisterRoutingDest(routableOutput, next++);
        }

        /// <summary>
        /// Stateless wrapper; the same instance is reused across every port passed to ProcessPort.
        /// </summary>
        public sealed class Controller : IControlsMadiPorts
        {
            public Controller()
            {
            }

            void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver targetPortDriver)
            {
                RegisterRouteNames(targetPortDriver);
            }
        }

        /// <summary>
        /// A <see cref="RoutedDomainNamesServer.IContext" /> to advertise MADI connector routable inputs and outputs.
        /// Note that there are no slaves to this instance.
        /// </summary>
        private class RoutingContext : RoutedDomainNamesServer.IContext
        {
            // ReSharper disable InconsistentNaming
            private readonly AssignerRegularity regularity;
            /// <summary>
            /// Host and port numbers are stored one-based; a driver at host index 0 and port index
            /// 2 yields host 1, port 3.
            /// </summary>
            private readonly int             hostNumber;
            private readonly int             portNumber;
            /// <summary>Initializes a new instance of the <see cref="RoutingContext" /> class.</summary>
            /// <param name="madiPortDriver">The target MADI port driver instance.</param>
            public RoutingContext(MadiPortDriver madiPortDriver)
            {
                PriroraAssert.Assert(madiPortDriver != null, "madiPortDriver is null");

                regularity          = madiPortDriver.Host.Regularity;
                hostNumber         = madiPortDriver.Host.Index + 1;
                portNumber  = madiPortDriver.IndexOnHost + 1;
            }

            IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
            {
                // Returns an empty sequence rather than null, so callers can enumerate without a
                // check.
                get { yield break; }
            }

            // ReSharper restore InconsistentNaming

            /// <summary>
            /// Builds a <see cref="FunctionId" />, given a <paramref name="name" />for the specified
            /// <paramref name="index" />.
            /// </summary>
            /// <param name="name">Name to identify port.</param>
            /// <param name="index">Routable index.</param>
            /// <returns>
            /// A <see cref="FunctionId" /> for the specified <paramref name="name" /> and
            /// <paramref name="index" />.
            /// </returns>
            FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string name,
                                                                  int index)
            {
                // The function id text is the name and index joined by a space, e.g. a name with
                // index 3 gives "<name> 3", scoped by regularity, host and port.
                return new FunctionId($"{name} {index}",
                                      regularity,
                                      hostNumber,
                                      portNumber);
            }
        }
    }
}
