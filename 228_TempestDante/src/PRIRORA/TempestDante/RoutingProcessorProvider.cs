/*
 * Creates the shared routing Processor and starts it once the configured-interfaces provider
 * allows. A start is tried at construction and again each time the provider raises
 * ConfiguredInterfacesChanged. Nothing starts while the provider says not to configure or is still
 * waiting for a specification.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante.NetworkConfig;
using static PRIRORA.TempestDante.Routing.DiagnosticResources;
using PRIRORA.UtilsLib;


namespace PRIRORA.TempestDante
{
	[Export(typeof(IProvidesProcessor))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed internal class RoutingProcessorProvider : IProvidesProcessor
	{
		[ImportingConstructor]
		private RoutingProcessorProvider(EnvironmentAccessor environmentAccessor, IProvidesConfiguredInterfaces configuredInterfacesProvider)
		{
			this.processor = CreateProcessor(environmentAccessor.Environment);
			this.configuredInterfacesProvider = configuredInterfacesProvider;
			this.configuredInterfacesProvider.ConfiguredInterfacesChanged += this.OnConfiguredInterfacesChanged;
			StartIfConfigured();
		}

		/// <summary>
		/// Sets shouldStart to false, and returns null, when configuration is turned off or still
		/// pending. Otherwise shouldStart is true, and the result holds each configured interface's
		/// Index per network. The result is null when no interfaces were configured, a case the log
		/// reports as routing using defaults.
		/// </summary>
		private static PerNetworkResources<int> GetRoutingInterfaceIndices(IProvidesConfiguredInterfaces provider, out bool shouldStart)
		{
			if (provider.DoNotConfigure())
			{
				Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "TempestDante.Routing: routing will not be undertaken.");
				shouldStart = false;
				return null;
			}

			if (provider.IsStillWaitingForSpecification()) {
				Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "TempestDante.Routing: routing will not be undertaken yet.");
				shouldStart = false;
				return null;
			}

			shouldStart = true;
			var configuredInterfaces = provider.ConfiguredInterfaces;
			if (configuredInterfaces != null) {
				var interfaces = configuredInterfaces.Select(entry => entry.Value).ToArray();
				Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "TempestDante.Routing: routing will use {0}.", interfaces.Select(managerInterface => managerInterface.Name).AsString(false, true, " "));
				return PerNetworkResources<int>.BuildFrom(interfaces.Select(managerInterface => managerInterface.Index));
			}

			Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "TempestDante.Routing: explicit network interface configuration has not been carried out; routing will use defaults.");
			return null;
		}

		/// <summary>
		/// Gives the processor a thread factory that makes background threads, which don't keep the
		/// process alive, and registers each one with ThreadManager.
		/// </summary>
		private static Processor CreateProcessor(PRIRORA.DanteDotNet.Environment environment)
		{
			return new Processor(environment, Trace, (name, start) =>
			{
				var thread = new Thread(start) { IsBackground = true, Name = name };
				ThreadManager.Add(thread);
				return thread;
			});
		}

		public Processor Processor => processor;

		private void OnConfiguredInterfacesChanged(object sender, EventArgs e)
		{
			StartIfConfigured();
		}

		/// <summary>
		/// When shouldStart is true, the index set goes to Start as it is, including a null set.
		/// </summary>
		private void StartIfConfigured()
		{
			bool shouldStart;
			var interfaceIndices = GetRoutingInterfaceIndices(configuredInterfacesProvider, out shouldStart);
			if (shouldStart) {
				processor.Start(interfaceIndices, ThreadManager.Add);
			}
		}

		private readonly Processor processor;
		private readonly IProvidesConfiguredInterfaces configuredInterfacesProvider;
	}
}
