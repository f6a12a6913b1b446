/*
 * Builds the shared routing processor and the device factory derived from it. ProcessorProvider
 * turns the interfaces chosen by NicConfiguration into a per-network set of interface indexes and
 * creates the processor with background worker threads. It starts the processor unless the host
 * asked for a configuration and none was applied. DeviceFactoryProvider imports that processor, so
 * composition creates the processor before the factory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Routing;
using System.Threading;
using System.Linq;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.Routing;

namespace PRIRORA.TempestDante {
	[Export(typeof(IProvidesDeviceFactory))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DeviceFactoryProvider : IProvidesDeviceFactory {
		private readonly DeviceFactory deviceFactory;

		[ImportingConstructor]
		private DeviceFactoryProvider([Import] IProvidesProcessor processorProvider) {
			// The factory is built once here, and shared creation means every importer receives
			// this same instance.
			this.deviceFactory = processorProvider.Processor.BuildDeviceFactory();
		}

		DeviceFactory IProvidesDeviceFactory.DeviceFactory { get { return deviceFactory; } }
	}

	[Export(typeof(IProvidesProcessor))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class ProcessorProvider : IProvidesProcessor {
		private readonly Processor processor;

		[ImportingConstructor]
		private ProcessorProvider(EnvironmentAccessor environmentAccessor, NicConfiguration nicConfiguration) {
			bool startProcessor;
			PerNetworkResources<int> interfaceIndexes;
			interfaceIndexes = GetInterfaceIndexes(nicConfiguration, out startProcessor);
			this.processor = CreateProcessor(environmentAccessor, interfaceIndexes);
			// Start receives the same Utils.StoreEventArgsStubLoader.QuoteOptions method that
			// CreateThread applies to each thread.
			if(startProcessor) { this.processor.Start(Utils.StoreEventArgsStubLoader.QuoteOptions); }
		}

		/// <summary>
		/// There are three outcomes. Configured interfaces give their Index values in the set's
		/// enumeration order, and the processor is started. No interfaces with a host-specified
		/// configuration give null, and the processor is not started. No interfaces otherwise give
		/// null, which the log describes as using defaults, and the processor still starts.
		/// </summary>
		private static PerNetworkResources<int> GetInterfaceIndexes(NicConfiguration nicConfiguration, out bool startProcessor) {
			startProcessor = true;
			PerNetworkResources<ManagerInterface> configured = nicConfiguration.ConfiguredInterfaces;
			if(configured != null) {
				var resources = configured;
				ManagerInterface[] interfaces = resources.Select(GetInterface).ToArray();
				PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "TempestDante.Routing: routing will use {0}.", interfaces.Select(GetName).DetachBookmark(false, true, " "));
				var ordered = interfaces;
				return PerNetworkResources<int>.BuildFrom(ordered.Select(GetIndex));
			}
			if(nicConfiguration.HostEnvironmentSpecifiedConfiguration) {
				PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "TempestDante.Routing: host environment specified a blank NIC configuration; Dante routing will not be undertaken.");
				startProcessor = false;
			} else { PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "TempestDante.Routing: explicit network interface configuration has not been carried out; Dante routing will use defaults."); }
			return null;
		}

		private static Processor CreateProcessor(EnvironmentAccessor environmentAccessor, PerNetworkResources<int> interfaceIndexes) {
			// A null interfaceIndexes is passed through unchanged, and CreateThread is handed to
			// the processor as its thread factory.
			var processor = new Processor(environmentAccessor.Environment, DiagnosticResources.Trace, interfaceIndexes, CreateThread);
			processor.SystemEventsTraceSource = PRIRORA.Severity.SeverityTraces.SystemEventTrace;
			return processor;
		}

		Processor IProvidesProcessor.Processor { get { return processor; } }

		private static ManagerInterface GetInterface(KeyValuePair<NetworkId, ManagerInterface> entry) {
			return entry.Value;
		}

		private static string GetName(ManagerInterface managerInterface) {
			return managerInterface.Name;
		}

		private static int GetIndex(ManagerInterface managerInterface) {
			return managerInterface.Index;
		}

		private static Thread CreateThread(string name, ParameterizedThreadStart start) {
			Thread thread;
			// Background threads do not keep the process alive after the foreground threads end,
			// and each thread takes the name its caller supplies.
			thread = new Thread(start) { IsBackground = true, Name = name };
			Utils.StoreEventArgsStubLoader.QuoteOptions(thread);
			return thread;
		}
	}
}
