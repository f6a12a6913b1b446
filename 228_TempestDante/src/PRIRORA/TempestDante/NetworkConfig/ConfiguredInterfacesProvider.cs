/*
 * Chooses the network interfaces (NICs) that CMM uses on each network and exposes the result
 * through ConfiguredInterfaces and a change event. All the work starts in the container-called
 * constructor. Without a specification provider it tries the XML config file and falls back to
 * CMM's current selections. With a provider it walks the provider's modes in priority order, stops
 * at the first that succeeds and records it as InitialisationMode. In ToSpecification mode the
 * interfaces may be applied later, when the provider signals that its specification has become
 * ready.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using SolteRen.ConMon;

using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.Severity;
using PRIRORA.TempestDante.Process;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.NetworkConfig
{
    /// <summary>
    /// Shared creation means the container builds one instance, so the selection runs once and
    /// every importer of either export sees the same result.
    /// </summary>
    [Export]
    [Export(typeof (IProvidesConfiguredInterfaces))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ConfiguredInterfacesProvider : IProvidesConfiguredInterfaces
    {
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("TempestDante.NetworkConfig.NicsSelectionInitialiser", SourceLevels.Information);

        private readonly PRIRORA.DanteDotNet.Environment env;

        /// <summary>
        /// Starts null; a failed query or apply assigns null here too, because assignment comes
        /// before the null check in the calling methods.
        /// </summary>
        private PerNetworkResources<ManagerInterface> _configuredInterfaces;

        /// <summary>
        /// Stays null when no provider was imported, since that path never sets it, and when no
        /// mode in the provider's list succeeds.
        /// </summary>
        private ConfigurationMode? _initialisationMode;

        [ImportingConstructor]
        private ConfiguredInterfacesProvider(
            EnvironmentAccessor envAccessor,
            [Import(AllowDefault = true)] IProvidesNicsSpecification specificationProvider)
        {
            env = envAccessor.Environment;

            // AllowDefault makes the import null rather than a composition failure when no
            // provider export exists.
            if (specificationProvider == null)
            {
                // Both return values are otherwise ignored, so if the file and the CMM query both
                // fail, ConfiguredInterfaces ends up null.
                if (!UseConfigFileIfPresent())
                {
                    UseConMonCurrentConfig();
                }

                return;
            }

            EvaluateSpecificationProvider(specificationProvider);
        }

        public PerNetworkResources<ManagerInterface> ConfiguredInterfaces
        {
            get { return _configuredInterfaces; }
            // Every assignment raises the change event, even when the value is null or unchanged.
            private set
            {
                _configuredInterfaces = value;
                OnConfiguredInterfacesChanged();
            }
        }

        public event EventHandler ConfiguredInterfacesChanged;

        private void OnConfiguredInterfacesChanged()
        {
            // Copying to a local first means a handler removed on another thread between the check
            // and the call cannot cause a NullReferenceException.
            var onChanged = ConfiguredInterfacesChanged;
            if (onChanged != null)
            {
                onChanged(this, EventArgs.Empty);
            }
        }

        public ConfigurationMode? InitialisationMode
        {
            get { return _initialisationMode; }
            private set
            {
                _initialisationMode = value;
            }
        }

        private string DebugConfiguredInterfaces
        {
            // Only used in trace messages; yields an empty string while nothing is configured.
            get { return ConfiguredInterfaces == null ? string.Empty : ConfiguredInterfaces.AsString(false, false, ","); }
        }

        private bool UseConMonCurrentConfig()
        {
            // Disposing the querier disposes its CMM client, so the client lives only for this one
            // read.
            using (var querier = new ConMonManagerQuerier(env, "CMM interfaces query"))
            {
                ConfiguredInterfaces = querier.GetCurrentConMonConfiguredInterfaces();
            }

            // Null here means the CMM client did not report ready within its timeout.
            if (ConfiguredInterfaces == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "TempestDante.NetworkConfig: failed to get CMM's current NIC selections.");
                return false;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0,
                "TempestDante.NetworkConfig: configured for use of CMM's current NIC selections ({0}).", DebugConfiguredInterfaces);
            return true;
        }

        private bool ApplySpecification(NicsSpecification specification)
        {
            // An invalid specification never reaches CMM and makes no assignment, so the change
            // event is not raised.
            if (!specification.IsValid) return false;

            using (var setter = new ConfiguredInterfacesPerNetworkSetter(env))
            {
                ConfiguredInterfaces = setter.SetConMonConfiguredInterfaces(specification);
            }

            return ConfiguredInterfaces != null;
        }

        private void EvaluateSpecificationProvider(IProvidesNicsSpecification provider)
        {
            // For example, with modes [StandardConfigFile, CmmDefaults] and no readable file, the
            // loop falls through to CmmDefaults. If every mode fails, InitialisationMode stays
            // null. Each failed attempt may still have assigned null and raised the change event.
            foreach (var mode in provider.ConfigurationModesInPriorityOrder)
            {
                if (LookUpSpecification(mode, provider))
                {
                    InitialisationMode = mode;
                    return; // Configured as requested
                }
            }
        }

        private bool LookUpSpecification(
            ConfigurationMode configMode,
            IProvidesNicsSpecification specProvider)
        {
            switch (configMode)
            {
                // Counts as success without touching anything, so lower-priority modes are
                // skipped.
                case ConfigurationMode.None: // Configured explicitly to leave CMM config alone
                    return true;
                case ConfigurationMode.CmmDefaults: // Configure to CMM's existing settings
                    return UseConMonCurrentConfig();
                case ConfigurationMode.StandardConfigFile: // Specified through standard configuration file
                    return UseConfigFileIfPresent();
                case ConfigurationMode.ToSpecification: // explicit specification
                    // Subscribing before the first attempt means a readiness signal raised after
                    // the attempt still triggers a retry. The case returns true whether or not the
                    // specification was applied, so lower-priority modes are never tried after it.
                    specProvider.SpecificationBecameReady += OnSpecBecameReady;
                    AttemptUseOfSpecification(specProvider);
                    return true;
                default:
                    // An unrecognised mode counts as failure, and the loop moves to the next one.
                    return false;
            }
        }

        private void AttemptUseOfSpecification(IProvidesNicsSpecification specProvider)
        {
            bool specReady;
            // The out flag separates "not ready yet" from "ready but blank", which is a null
            // result.
            var spec = specProvider.GetSpecification(out specReady);

            if (specReady == false)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0,
                    "TempestDante.NetworkConfig: NIC specification is not ready yet.");
                // The subscription is kept, so OnSpecBecameReady will call this method again.
                return;
            }

            // Unsubscribing once the specification is ready means at most one application follows
            // readiness.
            specProvider.SpecificationBecameReady -= OnSpecBecameReady;

            // ConfiguredInterfaces keeps whatever value it already had.
            if (spec == null) // Blank spec - leave untouched.
            {
                traceSource.TraceEvent(TraceEventType.Information, 0,
                    "TempestDante.NetworkConfig: blank NIC specification has been provided.");
                return;
            }

            // There is no fallback to other modes here, because LookUpSpecification has already
            // reported success.
            if (!ApplySpecification(spec))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "TempestDante.NetworkConfig: failed to apply provided NIC specification ({0}).", spec);
                return;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0,
                "TempestDante.NetworkConfig: applied specified NIC configuration ({0}).", DebugConfiguredInterfaces);
        }

        /// <summary>
        /// Read NIC configuration from file then apply it.
        /// </summary>
        /// <returns>True if configuration was successful, false otherwise.</returns>
        private bool UseConfigFileIfPresent()
        {
            // Null covers a missing or unreadable file and a file without the expected root
            // element.
            var fileSpec = XmlFileIo.ReadConfigurationTextFile();
            if (fileSpec == null)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0,
                    "TempestDante.NetworkConfig: failed to read NIC configuration from config file.");
                return false;
            }

            if (!ApplySpecification(fileSpec))
            {
                // Logged as a warning, because the caller may still fall back to CMM's current
                // configuration.
                traceSource.TraceEvent(TraceEventType.Warning, 0,
                    "TempestDante.NetworkConfig: failed to apply NIC configuration specified by config file ({0}).", fileSpec);
                return false;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0,
                "TempestDante.NetworkConfig: applied NIC configuration specified by config file ({0}).", DebugConfiguredInterfaces);
            return true;
        }

        private void OnSpecBecameReady(object sender, EventArgs eventArgs)
        {
            // Relies on the provider raising the event with itself as the sender.
            AttemptUseOfSpecification((IProvidesNicsSpecification) sender);
        }
    }
}
