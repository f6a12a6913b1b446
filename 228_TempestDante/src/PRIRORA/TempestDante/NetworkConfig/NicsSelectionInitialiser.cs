/*
 * Chooses the network interfaces the Dante API uses by trying configuration modes in priority
 * order until one succeeds. With no registered specification provider, the order is the config
 * file and then the connection-manager defaults; otherwise the provider supplies the order. The
 * mode that succeeded is kept in ConfigurationMode, which both query methods read. ToSpecification
 * can succeed before anything is applied: it subscribes to the provider's ready event, and
 * OnSpecificationBecameReady finishes the work once the specification arrives.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante.NetworkConfig
{
    public sealed class NicsSelectionInitialiser
    {
        public NicsSelectionInitialiser()
        {
        }

        /// <summary>
        /// Lazy creates the shared instance on first access to Instance and is thread-safe by
        /// default.
        /// </summary>
        private static readonly Lazy<NicsSelectionInitialiser> instance = new Lazy<NicsSelectionInitialiser>(() => new NicsSelectionInitialiser());

        public static NicsSelectionInitialiser Instance
        {
            get
            {
                return instance.Value;
            }
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("TempestDante.NetworkConfig.NicsSelectionInitialiser", SourceLevels.Information);

        public void ConfigureNetworkInterfaces()
        {
            IEnumerable<ConfigurationMode> configurationModes;
            // False when no provider has been registered with NicsSpecificationProvider, whose
            // priority list would then be empty.
            if (!NicsSpecificationProvider.Instance.IsSpecificationSupported())
            {
                configurationModes = new[]
                {
                    NetworkConfig.ConfigurationMode.StandardConfigFile,
                    NetworkConfig.ConfigurationMode.CmmDefaults
                };
            }
            else
            {
                configurationModes = NicsSpecificationProvider.Instance.ConfigurationModesInPriorityOrder;
            }
            // Mode None always succeeds, so ConfigureNetworkInterfaces always ends in a defined
            // state; in that fallback case the ConfigurationMode property is set to None, so
            // WillNotConfigure returns true.
            if (!TryConfigureInOrder(configurationModes))
            {
                TryConfigure(NetworkConfig.ConfigurationMode.None);
                ConfigurationMode = NetworkConfig.ConfigurationMode.None;
            }
        }

        /// <summary>
        /// Null until ConfigureNetworkInterfaces has run, and both query methods return false while
        /// it is null.
        /// </summary>
        private ConfigurationMode? ConfigurationMode
        {
            get; set;
        }

        public bool WillNotConfigure()
        {
            return ConfigurationMode != null && ConfigurationMode.Value == NetworkConfig.ConfigurationMode.None;
        }

        public bool IsStillWaitingForSpecification()
        {
            // True after ToSpecification was chosen while the specification was not ready, until
            // the Dante API reports configured interfaces.
            return ConfigurationMode != null && ConfigurationMode.Value == NetworkConfig.ConfigurationMode.ToSpecification && DanteAPI.ConfiguredNetworkInterfaces == null;
        }

        private string ConfiguredInterfacesText
        {
            get
            {
                // Used only in log messages, and empty when the Dante API has no configured
                // interfaces.
                return DanteAPI.ConfiguredNetworkInterfaces == null ? string.Empty : DanteAPI.ConfiguredNetworkInterfaces.AsString(false, false, ",");
            }
        }

        /// <summary>
        /// Returns on the first mode that succeeds, so later modes are never tried. For example,
        /// with StandardConfigFile then CmmDefaults, a readable config file means the
        /// connection-manager defaults are never used. An empty sequence returns false.
        /// </summary>
        private bool TryConfigureInOrder(IEnumerable<ConfigurationMode> configurationModes)
        {
            foreach (var configurationMode in configurationModes)
            {
                if (TryConfigure(configurationMode))
                {
                    ConfigurationMode = configurationMode;
                    return true;
                }
            }
            return false;
        }

        private bool TryConfigure(ConfigurationMode configurationMode)
        {
            switch (configurationMode)
            {
                case NetworkConfig.ConfigurationMode.None:
                    trace.TraceInformation("Initialised with ConfigurationMode.None");
                    return true;
                case NetworkConfig.ConfigurationMode.CmmDefaults:
                    return DanteAPI.ConfigureNetworkInterfacesFromConMonManager();
                case NetworkConfig.ConfigurationMode.StandardConfigFile:
                    return ConfigureFromConfigFile();
                case NetworkConfig.ConfigurationMode.ToSpecification:
                    // Subscribing before the first attempt lets a specification that becomes ready
                    // later still be applied through OnSpecificationBecameReady.
                    NicsSpecificationProvider.Instance.SpecificationBecameReady += OnSpecificationBecameReady;
                    return ConfigureToSpecification();
                default:
                    // Returning false lets the loop move on to the next mode after an unknown
                    // value.
                    PriroraAssert.Fail("Unknown configuration mode: " + configurationMode);
                    return false;
            }
        }

        private bool ConfigureToSpecification()
        {
            NicsSpecification spec;
            bool isReady;
            spec = NicsSpecificationProvider.Instance.GetSpecification(out isReady);
            // Not ready counts as success, so the loop stops with ToSpecification recorded, and
            // the interfaces are configured later from the ready event.
            if (!isReady)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "NIC specification is not ready yet.");
                return true;
            }
            // The handler is removed as soon as the specification is ready and before it is
            // checked, so a null or failed spec is not retried on later ready events.
            NicsSpecificationProvider.Instance.SpecificationBecameReady -= OnSpecificationBecameReady;
            if (spec == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Blank NIC specification has been provided.");
                return false;
            }
            if (!ApplySpecification(spec))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to apply provided NIC specification ({0}).", spec);
                return false;
            }
            trace.TraceEvent(TraceEventType.Information, 0, "Applied specified NIC configuration ({0}).", ConfiguredInterfacesText);
            return true;
        }

        private bool ConfigureFromConfigFile()
        {
            var spec = GroupSetDirectoryManager.SaveReference();
            if (spec == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to read NIC configuration from config file.");
                return false;
            }
            if (!ApplySpecification(spec))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to apply NIC configuration specified by config file ({0}).", spec);
                return false;
            }
            trace.TraceEvent(TraceEventType.Information, 0, "Applied NIC configuration specified by config file ({0}).", ConfiguredInterfacesText);
            return true;
        }

        private static bool ApplySpecification(NicsSpecification spec)
        {
            // An invalid spec (empty primary name) never reaches the Dante API. Otherwise the
            // primary name and, if present, the secondary name are passed in that order.
            return spec.IsValid && DanteAPI.ConfigureNetworkInterfaces(spec.InConMonManagerOrder.ToArray());
        }

        /// <summary>
        /// The bool result is discarded here, so a failure on this path shows only in the trace and
        /// no other mode is tried.
        /// </summary>
        private void OnSpecificationBecameReady(object sender, EventArgs e)
        {
            ConfigureToSpecification();
        }
    }
}
