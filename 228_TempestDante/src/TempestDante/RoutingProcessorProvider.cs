/*
 * Creates the shared routing Processor and starts it once the interface configuration allows. The
 * constructor builds the Processor, subscribes to ConfiguredInterfacesChanged and tries a first
 * start. Each later change event repeats the same attempt through StartProcessor.
 * GetProcessorInterfaces decides whether to start: not when configuration is disabled or the
 * specification is still awaited. Otherwise it starts with the configured interface indices, or
 * with null, meaning defaults, when there are no configured interfaces.
 */
namespace PRIRORA.TempestDante
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.Network;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.TempestDante.NetworkConfig;
    using PRIRORA.TempestDante.Routing;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Composition;
    using Environment = PRIRORA.DanteDotNet.Environment;

    [Export(typeof(IProvidesProcessor))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RoutingProcessorProvider : IProvidesProcessor
    {
        private readonly IProvidesConfiguredInterfaces configuredInterfacesProvider;

        [ImportingConstructor]
        private RoutingProcessorProvider(EnvironmentAccessor environmentAccessor,
            IProvidesConfiguredInterfaces configuredInterfacesProvider)
        {
            // The Processor and the provider field are both set before the handler is attached. A
            // change event raised right away therefore never sees either one unset.
            this.Processor = CreateProcessor(environmentAccessor.Environment);
            this.configuredInterfacesProvider = configuredInterfacesProvider;
            this.configuredInterfacesProvider.ConfiguredInterfacesChanged += this.OnConfiguredInterfacesChanged;
            // If the specification is not available yet, this first call does nothing, and the
            // start waits for a later ConfiguredInterfacesChanged event.
            this.StartProcessor();
        }

        public Processor Processor { get; }

        /// <summary>
        /// The out flag is needed because a null result alone is ambiguous: null with shouldStart
        /// true means start with defaults, while null with false means do not start.
        /// </summary>
        private static PerNetworkResources<int> GetProcessorInterfaces(
            IProvidesConfiguredInterfaces provider, out bool shouldStart)
        {
            // The do-not-configure check comes first, so a disabled configuration is never
            // reported as still waiting.
            if (provider.DoNotConfigure())
            {
                DiagnosticResources.Trace.TraceEvent(TraceEventType.Warning, 0,
                    "TempestDante.Routing: routing will not be undertaken.");
                shouldStart = false;
                return null;
            }

            if (provider.IsStillWaitingForSpecification())
            {
                DiagnosticResources.Trace.TraceEvent(TraceEventType.Information, 0,
                    "TempestDante.Routing: routing will not be undertaken yet.");
                shouldStart = false;
                return null;
            }

            shouldStart = true;
            var interfaces = provider.ConfiguredInterfaces;
            if (interfaces != null)
            {
                // Only the ManagerInterface values are kept, in pair order. For example, two
                // interfaces with indices 3 and 5 produce per-network resources built from 3 and
                // 5.
                var managers = interfaces.Select(pair => pair.Value).ToArray();

                DiagnosticResources.Trace.TraceEvent(TraceEventType.Information, 0,
                    "TempestDante.Routing: routing will use {0}.",
                    managers.Select(manager => manager.Name).AsString());

                return PerNetworkResources<int>.BuildFrom(managers.Select(manager => manager.Index));
            }

            DiagnosticResources.Trace.TraceEvent(TraceEventType.Information, 0,
                "TempestDante.Routing: explicit network interface configuration has not been carried out; routing will " +
                "use defaults.");

            return null;
        }

        private static Processor CreateProcessor(Environment environment)
        {
            return new Processor(environment, DiagnosticResources.Trace,
                (name, start) =>
                {
                    // Processor threads are background threads, so they do not keep the process
                    // alive. Each one is registered with ThreadManager before it is returned.
                    var thread = new Thread(start) { IsBackground = true, Name = name };
                    ThreadManager.Add(thread);
                    return thread;
                });
        }

        private void OnConfiguredInterfacesChanged(object sender, EventArgs e)
        {
            // Every change event calls Start again, passing the interfaces current at that moment.
            this.StartProcessor();
        }

        private void StartProcessor()
        {
            var processorInterfaces =
                GetProcessorInterfaces(this.configuredInterfacesProvider, out var shouldStart);

            if (shouldStart)
            {
                // processorInterfaces may be null here, in which case the Processor is started
                // without explicit interfaces, using defaults.
                this.Processor.Start(processorInterfaces, ThreadManager.Add);
            }
        }
    }
}
