/*
 * Chooses which network interfaces the CMM client created by DanteAPI uses and tracks whether any
 * Dante network is plugged in. ConfigureNetworkInterfaces tries the provider's configuration modes
 * in order, then None, until one succeeds. Each successful mode stores the matched
 * ManagerInterface set, hands their names to the adapter monitor, subscribes to its changes and
 * derives PluggedIn. AppliedConfigurationMode records the winning mode, and its first assignment
 * raises NetworkInterfaceConfigurationCompleted. The static provider and monitor must be set
 * before Instance is first read, and the ToSpecification mode may defer all of this until the
 * provider's SpecificationBecameReady event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.UtilsLib;
using static PRIRORA.DanteDotNet.NetworkInterfaceConfigurationFileParser;
using ManagerInterface = SolteRen.ConMon.ManagerInterface;

namespace PRIRORA.DanteDotNet.Network
{
    public class NetworkInterfaceManager
    {
        /// <summary>
        /// Thrown inside the retry loops so that a failed CMM step becomes a logged attempt that is
        /// retried.
        /// </summary>
        private class NetworkInterfaceConfigurationException : Exception
        {
            public NetworkInterfaceConfigurationException(string message)
                : base(message)
            {
            }
        }

        private static IProvidesNetworkAdapterConfiguration networkAdapterConfigurationProvider;
        private static IMonitorsNetworkAdapters networkAdapterMonitor;

        /// <summary>
        /// Runs once, through the Lazy instance, so these assertions check the static provider and
        /// monitor at the first read of Instance.
        /// </summary>
        private NetworkInterfaceManager()
        {
            PriroraAssert.Assert(NetworkAdapterConfigurationProvider != null, "A NetworkAdapterConfigurationProvider must be provided.");
            PriroraAssert.Assert(NetworkAdapterMonitor != null, "A NetworkAdapterMonitor must be provided.");
        }

        /// <summary>
        /// Must be set before Instance is first read, because the constructor asserts it is
        /// non-null. The getter is private, so only this class reads it.
        /// </summary>
        public static IProvidesNetworkAdapterConfiguration NetworkAdapterConfigurationProvider
        {
            private get { return networkAdapterConfigurationProvider; }
            set { networkAdapterConfigurationProvider = value; }
        }

        public static IMonitorsNetworkAdapters NetworkAdapterMonitor
        {
            private get { return networkAdapterMonitor; }
            set { networkAdapterMonitor = value; }
        }

        private static readonly PRIRORA.Severity.SeverityTraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("NetworkInterfaceManager", SourceLevels.Information);
        /// <summary>
        /// Lazy in its default mode creates the single instance thread-safely on first access.
        /// ConfiguredNetworkInterfaces checks IsValueCreated so that it never forces creation.
        /// </summary>
        private static readonly Lazy<NetworkInterfaceManager> instance = new Lazy<NetworkInterfaceManager>(() => new NetworkInterfaceManager());

        public static NetworkInterfaceManager Instance => instance.Value;

        /// <summary>
        /// Guards the ToSpecification path so that ConfigureByWatchingSpecificationChange and
        /// OnSpecificationBecameReady configure at most once between them.
        /// </summary>
        private readonly object configurationCriticalSection = new object();

        /// <summary>
        /// Null until a mode stores a matched set. Each CMM configuration attempt overwrites it,
        /// even with null when it fails.
        /// </summary>
        private PerNetworkResources<ManagerInterface> configuredInterfaces;

        private PerNetworkResources<ManagerInterface> ConfiguredInterfaces
        {
            get { return configuredInterfaces; }
            set { configuredInterfaces = value; }
        }

        /// <summary>
        /// The interfaces configured so far, in network order; null before the manager is used or
        /// while none are configured.
        /// </summary>
        internal static ManagerInterface[] ConfiguredNetworkInterfaces => instance.IsValueCreated ? instance.Value.ConfiguredInterfaces?.ToArray() : null;

        public event EventHandler NetworkInterfaceConfigurationCompleted;

        private bool dataNetworkIsPluggedIn;
        /// <summary>
        /// The setter raises PluggedInChanged, with a null sender, only when the value actually
        /// changes, so repeated identical monitor reports raise nothing.
        /// </summary>
        internal bool PluggedIn
        {
            get => dataNetworkIsPluggedIn;
            private set
            {
                if (value != dataNetworkIsPluggedIn)
                {
                    dataNetworkIsPluggedIn = value;
                    traceSource.TraceInformation("Dante network connection now {0}", dataNetworkIsPluggedIn ? "available" : "unavailable");
                    PluggedInChanged?.Invoke(null, EventArgs.Empty);
                }
            }
        }

        internal event EventHandler PluggedInChanged;

        /// <summary>
        /// Both project the configured set in its enumeration order and return an empty array, not
        /// null, before any set is stored.
        /// </summary>
        public int[] NetworkInterfaceIndices => configuredInterfaces == null ? Array.Empty<int>() : configuredInterfaces.Select(kvp => kvp.Value.Index).ToArray();
        internal string[] InterfaceNames => configuredInterfaces == null ? Array.Empty<string>() : configuredInterfaces.Select(kvp => kvp.Value.Name).ToArray();

        private ConfigurationMode? appliedConfigurationMode;

        public ConfigurationMode? AppliedConfigurationMode
        {
            get => appliedConfigurationMode;
            // Completion fires only on a change. Nothing here sets the mode back to null, so it
            // fires once, when the first mode is applied.
            private set
            {
                if (value != appliedConfigurationMode)
                {
                    appliedConfigurationMode = value;
                    NetworkInterfaceConfigurationCompleted?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool NetworkInterfaceConfigurationIsComplete => AppliedConfigurationMode.HasValue;

        /// <summary>
        /// True when the chain ended on None, either because every earlier mode failed or because a
        /// deferred specification later failed to configure.
        /// </summary>
        public bool WillNotConfigureNetworkInterfaces => AppliedConfigurationMode.HasValue && AppliedConfigurationMode.Value == ConfigurationMode.None;

        public void ConfigureNetworkInterfaces()
        {
            // Returns at once only after a mode is applied; a deferred ToSpecification leaves the
            // mode null.
            if (AppliedConfigurationMode.HasValue)
            {
                return;
            }

            try
            {
                // None is pushed first so that it pops last as the fallback. Pushing the
                // provider's modes in reverse makes them pop in the provider's own order: for
                // modes CmmDefaults then StandardConfigFile, the pops are CmmDefaults,
                // StandardConfigFile, None.
                var availableConfigurationModes = new Stack<ConfigurationMode>();
                availableConfigurationModes.Push(ConfigurationMode.None);
                NetworkAdapterConfigurationProvider.GetConfigurationModes().Reverse().ForEach(mode => availableConfigurationModes.Push(mode));

                do
                {
                    var configurationMode = availableConfigurationModes.Pop();
                    // A true result, including a deferred ToSpecification, clears the stack and
                    // ends the loop. None always returns true, so the loop never runs past it.
                    if (ApplyConfiguration(configurationMode))
                    {
                        availableConfigurationModes.Clear();
                    }
                } while (availableConfigurationModes.Count > 0);
            }
            catch (Exception x)
            {
                // Reached by exceptions outside the per-mode handlers, such as from
                // GetConfigurationModes or a completion handler; the mode then stays unset.
                traceSource.TraceEvent(TraceEventType.Error, "Failed to configure network interfaces with {0}", x);
            }
        }

        private bool ApplyConfiguration(ConfigurationMode configurationMode)
        {
            switch (configurationMode)
            {
                case ConfigurationMode.None:
                    traceSource.TraceInformation("Initialised with ConfigurationMode.None");
                    AppliedConfigurationMode = configurationMode;
                    return true;

                case ConfigurationMode.CmmDefaults:
                    if (ConfigureFromCmmDefaults())
                    {
                        AppliedConfigurationMode = configurationMode;
                        return true;
                    }
                    return false;

                case ConfigurationMode.StandardConfigFile:
                    if (ConfigureFromStandardConfigFile())
                    {
                        AppliedConfigurationMode = configurationMode;
                        return true;
                    }
                    return false;

                // This mode does not set AppliedConfigurationMode here, because the called method
                // sets it itself or leaves it to the readiness event.
                case ConfigurationMode.ToSpecification:
                    return ConfigureByWatchingSpecificationChange();
            }
            // Reached only by a value that matches no case; a false result lets the loop try the
            // next mode.
            PriroraAssert.Fail($"Unknown configuration mode: {configurationMode}");
            return false;
        }

        private bool ConfigureFromCmmDefaults()
        {
            try
            {
                if (ConfigureWithCmmDefaults())
                {
                    // This step and the next two recur in every mode. The monitor gets the
                    // configured names before the subscription, so a change event raised by
                    // SetNetworkAdaptersToMonitor is not seen here, and the explicit Handle call
                    // sets PluggedIn from the current state instead.
                    NetworkAdapterMonitor.SetNetworkAdaptersToMonitor(PerNetworkResources<string>.BuildFrom(ConfiguredInterfaces, networkInterface => networkInterface.Name));
                    NetworkAdapterMonitor.NetworkAdaptersIpEnabledChanged += OnNetworkAdaptersIpEnabledChanged;
                    HandleNetworkAdaptersIpEnabledChanged();
                    return true;
                }

                return false;
            }
            catch (Exception x)
            {
                traceSource.TraceEvent(TraceEventType.Error, "Failed to configure from CMM with {0}", x);
            }

            return false;
        }

        private bool ConfigureFromStandardConfigFile()
        {
            try
            {
                // A missing or unreadable file yields null, and this mode then fails without
                // touching ConfiguredInterfaces.
                var specifiedNetworkAdapterNames = Parse();
                if (specifiedNetworkAdapterNames == null)
                {
                    return false;
                }
                if (ConfigureFromNetworkAdapterNames(specifiedNetworkAdapterNames.ToArray()))
                {
                    NetworkAdapterMonitor.SetNetworkAdaptersToMonitor(PerNetworkResources<string>.BuildFrom(ConfiguredInterfaces, networkInterface => networkInterface.Name));
                    NetworkAdapterMonitor.NetworkAdaptersIpEnabledChanged += OnNetworkAdaptersIpEnabledChanged;
                    HandleNetworkAdaptersIpEnabledChanged();
                    return true;
                }
                return false;
            }
            catch (Exception x)
            {
                traceSource.TraceEvent(TraceEventType.Error, "Failed to configure using standard config file with {0}", x);
            }

            return false;
        }

        private bool ConfigureByWatchingSpecificationChange()
        {
            try
            {
                // Subscribing before checking readiness means a readiness event raised between the
                // check and the subscription is not lost. The lock and completion check then stop
                // both paths from configuring twice.
                NetworkAdapterConfigurationProvider.SpecificationBecameReady += OnSpecificationBecameReady;
                if (NetworkAdapterConfigurationProvider.SpecificationIsReady)
                {
                    lock (configurationCriticalSection)
                    {
                        // The event handler may already have configured on another thread.
                        if (NetworkInterfaceConfigurationIsComplete)
                        {
                            return true;
                        }

                        // Unsubscribing before configuring stops a later readiness event from
                        // repeating the work. If configuration then fails, false lets the loop
                        // fall through to the next mode.
                        NetworkAdapterConfigurationProvider.SpecificationBecameReady -= OnSpecificationBecameReady;
                        if (ConfigureFromNamesSpecifiedByConfigurationProvider())
                        {
                            AppliedConfigurationMode = ConfigurationMode.ToSpecification;
                            return true;
                        }
                        return false;
                    }
                }
                // Not ready yet: returning true stops the mode loop, and configuration stays
                // incomplete until OnSpecificationBecameReady runs.
                return true;
            }
            catch (Exception x)
            {
                traceSource.TraceEvent(TraceEventType.Error, "Failed to configure using specification with {0}", x);
            }

            return false;
        }

        private void OnSpecificationBecameReady(object sender, EventArgs e)
        {
            if (NetworkAdapterConfigurationProvider.SpecificationIsReady)
            {
                lock (configurationCriticalSection)
                {
                    if (NetworkInterfaceConfigurationIsComplete)
                    {
                        return;
                    }
                    NetworkAdapterConfigurationProvider.SpecificationBecameReady -= OnSpecificationBecameReady;
                    // No fallback loop runs here, so a failure applies None, which still completes
                    // configuration and raises the completion event.
                    AppliedConfigurationMode = ConfigureFromNamesSpecifiedByConfigurationProvider() ? ConfigurationMode.ToSpecification : ConfigurationMode.None;
                }
            }
        }

        private bool ConfigureFromNamesSpecifiedByConfigurationProvider()
        {
            var specifiedNetworkAdapterNames = NetworkAdapterConfigurationProvider.GetSpecifiedNetworkAdapterNames();
            if (specifiedNetworkAdapterNames == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, "NetworkAdapterConfigurationProvider returned no network adapter names.");
                return false;
            }
            if (ConfigureFromNetworkAdapterNames(specifiedNetworkAdapterNames.ToArray()))
            {
                NetworkAdapterMonitor.SetNetworkAdaptersToMonitor(PerNetworkResources<string>.BuildFrom(ConfiguredInterfaces, networkInterface => networkInterface.Name));
                NetworkAdapterMonitor.NetworkAdaptersIpEnabledChanged += OnNetworkAdaptersIpEnabledChanged;
                HandleNetworkAdaptersIpEnabledChanged();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the interfaces CMM already has configured rather than setting any, trying up to
        /// five times.
        /// </summary>
        private bool ConfigureWithCmmDefaults()
        {
            PerNetworkResources<ManagerInterface> configuredInterfaces = null;
            var configurationIsDone = false;

            var attempts = 0;
            const int maxAttempts = 5;
            do
            {
                ++attempts;
                var attemptStopwatch = Stopwatch.StartNew();

                try
                {
                    using (var cmmClient = DanteAPI.CreateConMonManagerClientInstance())
                    {
                        if (!cmmClient.ConnectToServer())
                        {
                            throw new NetworkInterfaceConfigurationException("Cannot connect CMM to server.");
                        }

                        var availableInterfaces = cmmClient.ConfiguredInterfaces;
                        if (availableInterfaces == null)
                        {
                            throw new NetworkInterfaceConfigurationException("Failed to get CMM's configured interfaces.");
                        }

                        configuredInterfaces = PerNetworkResources<ManagerInterface>.BuildFrom(availableInterfaces);
                        // No interfaces is treated as an answer, not a failure: the loop ends with
                        // null and does not retry.
                        if (!configuredInterfaces.Any())
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to configure any interfaces from CMM.");
                            configuredInterfaces = null;
                        }

                        traceSource.TraceEvent(TraceEventType.Information, 0, "({0}/{1}): Configured n/w interfaces from CMM ({2})", attempts, maxAttempts, configuredInterfaces != null ? configuredInterfaces.AsString() : "*none*");
                        configurationIsDone = true;
                    }
                }
                catch (Exception x)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "({0}/{1}): Failed to configure n/w interfaces from CMM with {2}", attempts, maxAttempts, x);
                    // Each failed attempt is padded to at least one second, so a failure after 300
                    // ms sleeps 700 ms and one after 1200 ms does not sleep. The pad also runs
                    // after the fifth failure, before giving up.
                    var sleepDuration = 1000 - attemptStopwatch.ElapsedMilliseconds;
                    if (sleepDuration > 0)
                    {
                        Thread.Sleep((int)sleepDuration);
                    }
                }
            } while (!configurationIsDone && attempts < maxAttempts);

            if (!configurationIsDone)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to configure n/w interfaces from CMM after {0} attempts. Giving up.", attempts);
            }
            // Assigned even when null, so a failed mode clears any set stored by an earlier one.
            ConfiguredInterfaces = configuredInterfaces;
            return ConfiguredInterfaces != null;
        }

        /// <summary>
        /// Asks CMM to use the given adapter names, then keeps the available interfaces whose Name
        /// matches one of them, in the order the names were given. Unmatched names are dropped, and
        /// each failed attempt is retried up to five times with the same one-second padding.
        /// </summary>
        private bool ConfigureFromNetworkAdapterNames(string[] networkAdapterNames)
        {
            PerNetworkResources<ManagerInterface> configuredInterfaces = null;
            var configurationIsDone = false;

            var attempts = 0;
            const int maxAttempts = 5;
            do
            {
                ++attempts;
                var attemptStopwatch = Stopwatch.StartNew();

                try
                {
                    using (var cmmClient = DanteAPI.CreateConMonManagerClientInstance())
                    {
                        if (!cmmClient.ConnectToServer())
                        {
                            throw new NetworkInterfaceConfigurationException("Cannot connect CMM to server.");
                        }

                        if (!cmmClient.ConfigureInterfaces(networkAdapterNames))
                        {
                            throw new NetworkInterfaceConfigurationException("Failed to configure CMM's interfaces.");
                        }

                        var availableInterfaces = cmmClient.AvailableInterfaces;
                        if (availableInterfaces == null)
                        {
                            throw new NetworkInterfaceConfigurationException("Failed to get CMM's available interfaces.");
                        }

                        // String Equals here is ordinal and case-sensitive, and FirstOrDefault
                        // takes the first interface when a name occurs twice. Names A and B with
                        // only B available give a one-element array and the warning below.
                        configuredInterfaces = PerNetworkResources<ManagerInterface>.BuildFrom(
                            networkAdapterNames
                                .Select(name => availableInterfaces.FirstOrDefault(kvp => kvp.Name.Equals(name)))
                                .WhereNotNull().ToArray());
                        if (configuredInterfaces.Count() != networkAdapterNames.Length)
                        {
                            traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to configure the required number of CMM interfaces.");
                        }
                        // No match at all ends as null, and this method returns false.
                        if (!configuredInterfaces.Any())
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to configure any of the requested CMM interfaces.");
                            configuredInterfaces = null;
                        }

                        traceSource.TraceEvent(TraceEventType.Information, 0, "Configured CMM to use n/w interfaces ({0}).", configuredInterfaces != null ? configuredInterfaces.AsString() : "*none*");
                        configurationIsDone = true;
                    }
                }
                catch (Exception x)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "({0}/{1}): Failed to configure CMM n/w interfaces with {2}", attempts, maxAttempts, x);
                    var sleepDuration = 1000 - attemptStopwatch.ElapsedMilliseconds;
                    if (sleepDuration > 0)
                    {
                        Thread.Sleep((int)sleepDuration);
                    }
                }
            } while (!configurationIsDone && attempts < maxAttempts);

            if (!configurationIsDone)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to configure CMM n/w interfaces after {0} attempts. Giving up.", attempts);
            }
            ConfiguredInterfaces = configuredInterfaces;
            return ConfiguredInterfaces != null;
        }

        private void OnNetworkAdaptersIpEnabledChanged(object sender, PerNetworkResources<bool> networkAdaptersIpEnabled)
        {
            HandleNetworkAdaptersIpEnabledChanged();
        }

        /// <summary>
        /// PluggedIn is true when at least one network reports IP enabled. If every network reports
        /// false, or there are none, it is false.
        /// </summary>
        private void HandleNetworkAdaptersIpEnabledChanged()
        {
            PluggedIn = NetworkAdapterMonitor.NetworkAdaptersIpEnabled.Any(x => x.Value);
        }
    }
}
