/*
 * Builds the single shared Processor used for routing and starts it according to the configured
 * network interfaces. The constructor creates the processor, subscribes to
 * ConfiguredInterfacesChanged and makes a first StartRouting call. Each later configuration change
 * runs StartRouting again on the same processor. StartRouting turns the configuration into
 * per-network manager indexes through GetManagerIndexes, and it calls Processor.Start only when
 * that method reports that routing should happen.
 */
namespace PRIRORA.TempestDante
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using SolteRen.ConMon;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.Network;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.TempestDante.NetworkConfig;
    using PRIRORA.TempestDante.Routing;
    using PRIRORA.UtilsLib;
    using Environment = PRIRORA.DanteDotNet.Environment;

    /// <summary>
    /// Creates an appropriate <see cref="Processor"/> instance based on the settings in a
    /// <see cref="IProvidesConfiguredInterfaces"/> instance.
    /// </summary>
    [Export(typeof (IProvidesProcessor))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BookmarkResolverActivityService : IProvidesProcessor
    {
        private readonly Processor processor;
        private readonly IProvidesConfiguredInterfaces configuredInterfacesProvider;

        [ImportingConstructor]
        private BookmarkResolverActivityService(EnvironmentAccessor environmentAccessor, IProvidesConfiguredInterfaces configuredInterfacesProvider)
        {
            // CreateProcessor needs only the environment. StartRouting must come last because it
            // reads configuredInterfacesProvider, which is assigned just below.
            processor = CreateProcessor(environmentAccessor.Environment);
            this.configuredInterfacesProvider = configuredInterfacesProvider;
            this.configuredInterfacesProvider.ConfiguredInterfacesChanged += OnConfiguredInterfacesChanged;
            StartRouting();
        }

        /// <summary>
        /// Takes a configuration object indicating the user's config preference, and converts it into some
        /// concrete instance data that the <see cref="Processor"/> class can use.
        /// </summary>
        private static PerNetworkResources<int> GetManagerIndexes(IProvidesConfiguredInterfaces configuredInterfaces, out bool shouldRoute)
        {
            // Order matters here. An explicit do-not-configure choice is checked before a
            // still-pending specification, and both leave shouldRoute false and return null.
            if (configuredInterfaces.DoNotConfigure())
            {
                DiagnosticResources.Trace.TraceEvent(eventType: TraceEventType.Warning, id: 0, format: "TempestDante.Routing: routing will not be undertaken.");
                shouldRoute = false;
                return null;
            }

            if (configuredInterfaces.IsStillWaitingForSpecification())
            {
                // User might not have *opened* the interface pane yet, so we just don't resolve
                DiagnosticResources.Trace.TraceEvent(eventType: TraceEventType.Information, id: 0, format: "TempestDante.Routing: routing will not be undertaken yet.");
                shouldRoute = false;
                return null;
            }

            // From here on routing goes ahead. A null return now means "use default interfaces"
            // rather than "do not route", so callers must test shouldRoute rather than the null.
            shouldRoute = true;

            PerNetworkResources<ManagerInterface> interfacesByNetwork = configuredInterfaces.ConfiguredInterfaces;
            if (interfacesByNetwork != null)
            {
                ManagerInterface[] managerInterfaces = (from v in interfacesByNetwork select v.Value).ToArray();

                DiagnosticResources.Trace.TraceEvent(
                    eventType: TraceEventType.Information,
                    id: 0,
                    format: "TempestDante.Routing: routing will use {0}.",
                    args: new object[]
                    {
                        managerInterfaces.Select(mi => mi.Name).AsString(false, true, " ")
                    });

                // Only each interface's Index is carried into the result; the names are used just
                // for the trace message above.
                return PerNetworkResources<int>.BuildFrom(from mi in managerInterfaces
                    select mi.Index);
            }
            else
            {
                DiagnosticResources.Trace.TraceEvent(
                    eventType: TraceEventType.Information,
                    id: 0,
                    format: "TempestDante.Routing: explicit network interface configuration has not been carried out; routing will use defaults.");
                return null;
            }
        }

        private static Processor CreateProcessor(Environment environment)
        {
            return new Processor(environment, DiagnosticResources.Trace, (name, start) =>
            {
                // Background threads do not keep the process alive at exit. Each thread takes the
                // name the processor asks for.
                Thread thread = new Thread(start) { IsBackground = true, Name = name };
                ThreadManager.Add(thread);
                return thread;
            });
        }

        private void OnConfiguredInterfacesChanged(object sender, System.EventArgs e)
        {
            StartRouting();
        }

        private void StartRouting()
        {
            bool shouldRoute;
            PerNetworkResources<int> managerIndexes = GetManagerIndexes(configuredInterfacesProvider, out shouldRoute);
            if (shouldRoute)
            {
                // Every configuration change that still allows routing calls Start again on the
                // same processor instance.
                processor.Start(managerIndexes, ThreadManager.Add);
            }
        }

        /// <summary>
        /// Returns the instance built in the constructor, which is never replaced.
        /// </summary>
        public Processor Processor
        {
            get { return processor; }
        }
    }
}
