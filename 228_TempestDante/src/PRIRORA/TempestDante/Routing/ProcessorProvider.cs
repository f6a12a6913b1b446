using System;
using System.Linq;
using System.Diagnostics;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.Routing
{
	/// <summary>
	/// Shared class which supplies a processor for all servers
	/// </summary>
	public sealed class ProcessorProvider : IProvidesProcessor
	{
		private readonly Processor processor;

		/// <summary>
		/// Initialises a new instance of the <see cref="ProcessorProvider"/> class.
		/// </summary>
		public ProcessorProvider()
		{
			processor = CreateProcessor(DapiEnvironmentAccessor.Instance.DapiEnvironment);

			// The new instance is not kept; only what its constructor does with the subscription
			// source has any effect here.
			new global::TempestDante.ViewOptionsConditionSet(Processor.GetDanteSubscriptions);

			// Subscribing before the first apply means a change raised from here on re-applies;
			// ApplyNetworkInterfaces also runs once below so the current settings take effect
			// without waiting for an event.
			NicsSelectionInitialiser.Instance.ConfiguredInterfacesChanged += OnConfiguredInterfacesChanged;

			ApplyNetworkInterfaces();
		}

		/// <summary>
		/// Gets the processor.
		/// </summary>
		/// <value>The processor.</value>
		public Processor Processor
		{
			get
			{
				return processor;
			}
		}

		/// <summary>
		/// Gets the network interfaces the processor is to use.
		/// </summary>
		/// <param name="setup">Whether or not to setup according to the rules indicated by <see cref="ProvidesConfiguredInterfacesExtensions.IsStillWaitingForSpecification"/></param>
		/// <returns>The interface indices, or <c>null</c> for the defaults.</returns>
		private static PerNetworkResources<int> GetNetworkInterfaces(out bool setup)
		{
			// Checked first: mode None wins even if interfaces happen to be configured.
			if (NicsSelectionInitialiser.Instance.DoNotConfigure())
			{
				DiagnosticResources.Trace.TraceEvent(TraceEventType.Warning, 0, "TempestDante.Routing: routing will not be undertaken.");
				setup = false;
				return null;
			}

			if (NicsSelectionInitialiser.Instance.IsStillWaitingForSpecification())
			{
				DiagnosticResources.Trace.TraceEvent(TraceEventType.Information, 0, "TempestDante.Routing: routing will not be undertaken yet.");
				setup = false;
				return null;
			}

			setup = true;

			var configuredInterfaces = NicsSelectionInitialiser.Instance.ConfiguredInterfaces;
			if (configuredInterfaces != null)
			{
				// Only the values are used; the order of the index list follows the enumeration
				// order of the configured interfaces.
				var interfaces = configuredInterfaces.Select(kvp => kvp.Value).ToArray();
				DiagnosticResources.Trace.TraceEvent(TraceEventType.Verbose, 0, "TempestDante.Routing: routing will use {0}.", interfaces.Select(nic => nic.Name).AsString(separator: " "));
				return PerNetworkResources<int>.BuildFrom(interfaces.Select(nic => nic.Index));
			}

			DiagnosticResources.Trace.TraceEvent(TraceEventType.Information, 0, "TempestDante.Routing: explicit network interface configuration has not been carried out; routing will use defaults.");
			return null;
		}

		/// <summary>
		/// Creates the processor.
		/// </summary>
		/// <param name="dapi">The dapi.</param>
		/// <returns>The processor.</returns>
		private static Processor CreateProcessor(DapiEnvironment dapi)
		{
			return new Processor(dapi, DiagnosticResources.Trace);
		}

		/// <summary>
		/// Called when  configured interfaces changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The event arguments.</param>
		private void OnConfiguredInterfacesChanged(object sender, EventArgs e)
		{
			ApplyNetworkInterfaces();
		}

		/// <summary>
		/// Applies the configured network interfaces to the processor.
		/// </summary>
		private void ApplyNetworkInterfaces()
		{
			// setup is false both for "do not configure" and for "still waiting"; in those cases
			// the processor is left untouched rather than given defaults.
			var interfaces = GetNetworkInterfaces(out var setup);
			if (setup)
			{
				// A null interfaces value is passed through when configuration is allowed but
				// unset, which the summary above describes as meaning the defaults.
				Processor.SetNetworkInterfaces(interfaces);
			}
		}
	}
}
