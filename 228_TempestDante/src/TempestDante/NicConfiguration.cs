/*
 * Decides once, when composition creates this shared part, which network interfaces Dante uses,
 * and keeps the result for other parts. A host-supplied specification is tried first. The XML
 * config file is used when there is no host provider, or when the host attempt fails and the
 * provider allows fallback. Every path stores its outcome in ConfiguredInterfaces, which stays
 * null when nothing was applied.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.Severity;
using SolteRen.ConMon;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante {
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class NicConfiguration {
		private readonly PRIRORA.DanteDotNet.Environment environment;
		private PerNetworkResources<ManagerInterface> configuredInterfaces;
		/// <summary>
		/// Set when the host gave an explicit specification, even one that was null or failed to
		/// apply. ProcessorProvider reads it to decide whether to start routing.
		/// </summary>
		private bool hostEnvironmentSpecifiedConfiguration;
		private static readonly TraceSource trace = PRIRORA.Severity.SeverityTraces.SystemEventAlwaysTrace;

		[ImportingConstructor]
		private NicConfiguration(EnvironmentAccessor environmentAccessor, [Import(AllowDefault = true)] IProvidesNicsSpecification specificationProvider) {
			this.environment = environmentAccessor.Environment;
			if(specificationProvider != null) {
				if(ApplyHostSpecification(specificationProvider)) { return; }
				// The host attempt failed, and without permission to fall back,
				// ConfiguredInterfaces is left null.
				if(!specificationProvider.FallBackToConfigFile) { return; }
			}
			ApplyConfigFile();
		}

		public PerNetworkResources<ManagerInterface> ConfiguredInterfaces { get { return configuredInterfaces; } private set { configuredInterfaces = value; } }

		public bool HostEnvironmentSpecifiedConfiguration { get { return hostEnvironmentSpecifiedConfiguration; } private set { hostEnvironmentSpecifiedConfiguration = value; } }

		private bool ApplyCurrentConMonSelections() {
			bool success;
			using(var session = new BookmarkTreeStubLoader(environment, "CMM interfaces query")) {
				// Assigns whatever the session query returns, so a failed query leaves
				// ConfiguredInterfaces null.
				success = !((ConfiguredInterfaces = session.AllocatePartitionAndTestStream()) == null);
			}
			return success;
		}

		private bool ApplySpecification(NicsSpecification specification) {
			// An invalid specification is rejected before any session opens and leaves
			// ConfiguredInterfaces untouched.
			if(!specification.IsValid) {return false;}
			bool success;
			using(var session = new NicConfigurationSession(environment)) {
				success = !((ConfiguredInterfaces = session.ConfigureInterfaces(specification)) == null);
			}
			return success;
		}

		private bool ApplyHostSpecification(IProvidesNicsSpecification specificationProvider) {
			NicsSpecification specification;
			// Taking the current selections does not count as a host-specified configuration, so
			// the flag stays false on this path.
			if(specificationProvider.UseCurrentConMonManagerSelections) { return ApplyCurrentConMonSelections(); }
			// Set before the specification is fetched, so a null or failing specification still
			// marks the configuration as host-specified.
			HostEnvironmentSpecifiedConfiguration = true;
			specification = specificationProvider.GetSpecification();
			if(specification == null) {
				NicConfiguration.trace.TraceEvent(TraceEventType.Information, 0, "TempestDante.NetworkConfig: host environment specified a blank NIC configuration for Dante.");
				return false;
			}
			if(!ApplySpecification(specification)) {
				NicConfiguration.trace.TraceEvent(TraceEventType.Warning, 0, "TempestDante.NetworkConfig: failed to apply NIC configuration specified by the host environment ({0}).", specification);
				return false;
			}
			return true;
		}

		private void ApplyConfigFile() {
			NicsSpecification specification;
			specification = NicConfigFileReader.Load();
			// A missing or malformed file only logs a message and leaves ConfiguredInterfaces
			// null.
			if(specification == null) {
				trace.TraceEvent(TraceEventType.Information, 0, "TempestDante.NetworkConfig: failed to read NIC configuration from config file.");
				return;
			}
			if(ApplySpecification(specification)) { trace.TraceEvent(TraceEventType.Information, 0, "TempestDante.NetworkConfig: successfully applied NIC configuration specified by config file ({0}).", specification); return; }
			else { trace.TraceEvent(TraceEventType.Warning, 0, "TempestDante.NetworkConfig: failed to apply NIC configuration specified by config file ({0}).", specification); return; }
		}
	}
}
