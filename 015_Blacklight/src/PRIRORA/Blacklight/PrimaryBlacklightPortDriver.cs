using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight
{
    /// <summary>
    /// Provides access to a Primary bridge port driver (for an analog or digital device).
    /// </summary>
    public class PrimaryBlacklightPortDriver : BlacklightPortDriver, IHasSampleRate, IDiagnosticComponent
    {
        /// <summary>
        /// Provides thread synchronization.
        /// </summary>
        readonly object deviceTypeSync = new object();

        /// <summary>
        /// Is Blacklight device type detected on connector.
        /// </summary>
        private BlacklightDeviceType detectedDeviceType;

        /// <summary>
        /// Will be the same as detectedDeviceType, or differ depending on compatibility and configured modes.
        /// </summary>
        private BlacklightDeviceType? configuredDeviceType;

        /// <summary>
        /// Stores the IO Environment object.
        /// </summary>
        private IBlacklightEnvironment environment;

        /// <summary>
        /// Stores the handlers for the Blacklight device types.
        /// </summary>
        private readonly DeviceTypeMapping deviceTypeHandlers;

        /// <summary>
        /// Stores whether the port should operate in Live to Broadcast compatibility mode.
        /// </summary>
        private bool isInLiveToBroadcastCompatibilityMode;

        /// <summary>
        /// Stores the BlacklightPortNetDomains which describes this port.
        /// </summary>
        private readonly BlacklightPortNetDomains portNetDomains;

        /// <summary>
        /// Stores the Blacklight device which this port is driving.
        /// </summary>
        readonly MadiOnBlacklightDriver madiOnBlacklight;

        /// <summary>
        /// Stores the Blacklight port functions handler.
        /// </summary>
        private IProvidesBlacklightPortFunctions portFunctionsProvider;

        /// <summary>
        /// Provides access to a Primary bridge port driver for a MADI device.
        /// </summary>
        /// <param name="portIndex">The port's index on the host backplane (either 0 or 1).</param>
        /// <param name="blacklightPortNetDomains">The BlacklightPortNetDomains which describes this port.</param>
        /// <param name="blacklightEnvironment">The port's IO environment object.</param>
        /// <param name="driveSettings">The port's device type handlers.</param>
        /// <param name="redundancyRank">The port's redundancy rank.</param>
        internal PrimaryBlacklightPortDriver(int portIndex, BlacklightPortNetDomains blacklightPortNetDomains, IBlacklightEnvironment blacklightEnvironment, DeviceTypeMapping driveSettings, RedundancyRank redundancyRank)
            : base(portIndex, redundancyRank)
        {
            // Both must be present because the constructor uses them at once and later handler
            // lookups depend on the settings.
            PriroraAssert.Assert(blacklightPortNetDomains != null);
            PriroraAssert.Assert(driveSettings != null);

            // The error state monitor is only created for the broadcast family.
            if (Options.Options.IsBroadcastFamily)
                ErrorStateMonitor = new PrimaryBlacklightPortErrorStateMonitor(this);

            environment = blacklightEnvironment;
            // Subscribing here pairs with the unsubscribe in Dispose; the environment must be
            // non-null at this point.
            environment.SampleRateStatus.SampleRateChanged += HandleSampleRateChanged;
            madiOnBlacklight = new MadiOnBlacklightDriver(portIndex, blacklightPortNetDomains, this);
            portNetDomains = blacklightPortNetDomains;

            // The handlers must be stored before UseNoDeviceHandler runs, since it looks up the
            // None handler from them.
            deviceTypeHandlers = driveSettings;

            // Starts the port in the no-device state so the MADI ports are inactive until a
            // detection arrives.
            UseNoDeviceHandler();

            MadiOnBlacklight.IsFittedChanged += HandleHardwareSwitchChanges;
        }

        /// <summary>
        /// Gets the BlacklightPortNetDomains which describes this port.
        /// </summary>
        public BlacklightPortNetDomains BlacklightPortNetDomains
        {
            get
            {
                return portNetDomains;
            }
        }

        /// <summary>
        /// Gets this port's detected Blacklight port mode.
        /// </summary>
        public BlacklightPortMode DetectedMode
        {
            get
            {
                return DetectedDeviceType.GetBlacklightPortMode();
            }
        }

        /// <summary>
        /// Gets the MADI on Blacklight object for this port.
        /// </summary>
        public MadiOnBlacklightDriver MadiOnBlacklight
        {
            get
            {
                return madiOnBlacklight;
            }
        }

        /// <summary>
        /// Gets the Blacklight device type detected on this port.
        /// </summary>
        public BlacklightDeviceType DetectedDeviceType
        {
            get
            {
                return detectedDeviceType;
            }

            internal set
            {
                // The lock only guards the compare and store; change handling runs outside it so
                // handlers can read the type without blocking.
                lock (deviceTypeSync)
                {
                    if (detectedDeviceType == value)
                        return;

                    detectedDeviceType = value;
                }

                // Reached only when the value actually changed.
                HandleDetectedDeviceTypeChanged();
            }
        }

        /// <summary>
        /// Notifier of the detected device type changing.
        /// </summary>
        public event EventHandler DetectedDeviceTypeChanged;

        /// <summary>
        /// Raise detected type changed
        /// </summary>
        void OnDetectedDeviceTypeChanged()
        {
            EventHandler handler = DetectedDeviceTypeChanged;

            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// The backplane will either override the detected device type, or work out what the device type is.
        /// </summary>
        public BlacklightDeviceType? ConfiguredDeviceType
        {
            get
            {
                return configuredDeviceType;
            }

            internal set
            {
                // Same pattern as the detected type: compare and store under the lock, react
                // outside it.
                lock (deviceTypeSync)
                {
                    if (configuredDeviceType == value)
                        return;

                    configuredDeviceType = value;
                }

                HandleConfiguredDeviceTypeChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether Blacklight Network Converter is configured.
        /// </summary>
        public bool IsConfiguredDeviceTypeBridge
        {
            get
            {
                return configuredDeviceType.HasValue && configuredDeviceType.Value.IsBridgeDeviceType ();
            }
        }

        /// <summary>
        /// Notifier of the configured device type changing.
        /// </summary>
        public event EventHandler ConfiguredDeviceTypeChanged;

        /// <summary>
        /// Raise configured type changed
        /// </summary>
        void OnConfiguredDeviceTypeChanged()
        {
            EventHandler handler = ConfiguredDeviceTypeChanged;

            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this port is in Live to Broadcast compatibility mode.
        /// </summary>
        public bool IsInLiveToBroadcastCompatibilityMode
        {
            get { return isInLiveToBroadcastCompatibilityMode; }

            set
            {
                if (isInLiveToBroadcastCompatibilityMode == value)
                    return;

                isInLiveToBroadcastCompatibilityMode = value;

                // Only an X-Light concentrator detection is re-run when the mode flips, so its handler can
                // reapply with the new compatibility setting.
                if (detectedDeviceType == BlacklightDeviceType.XLightConcentrator)
                    deviceTypeHandlers.GetHandler(BlacklightDeviceType.XLightConcentrator).HandleDetectionOnPort (this);
            }
        }

        /// <summary>
        /// Gets this port's physical port mode component.
        /// </summary>
        public IProvidesPhysicalPortMode PhysicalPortMode
        {
            get 
            { 
                // The port mode components stay null until SetBlacklightPortModesProvider is
                // called.
                return portFunctionsProvider == null ? null : portFunctionsProvider.PhysicalPortMode; 
            }
        }

        /// <summary>
        /// Gets this port's requested Blacklight port mode component.
        /// </summary>
        public IProvidesBlacklightPortMode RequestedBlacklightPortMode
        {
            get 
            {
                return portFunctionsProvider == null ? null : portFunctionsProvider.RequestedBlacklightPortMode; 
            }
        }

        /// <summary>
        /// Gets this port's configured Blacklight port mode component.
        /// </summary>
        public IProvidesBlacklightPortMode ConfiguredBlacklightPortMode
        {
            get
            {
                return portFunctionsProvider == null ? null : portFunctionsProvider.ConfiguredBlacklightPortMode;
            }
        }

        /// <summary>
        /// Sets the Blacklight ports mode component.
        /// </summary>
        /// <param name="blacklightPortFunctionsProvider">The Blacklight port provider.</param>
        public void SetBlacklightPortModesProvider (IProvidesBlacklightPortFunctions blacklightPortFunctionsProvider)
        {
            PriroraAssert.Assert(Options.Options.SupportsBlacklightPortModes);
            portFunctionsProvider = blacklightPortFunctionsProvider;
            // The provider must expose a non-null configured mode, since the handler is attached
            // immediately.
            ConfiguredBlacklightPortMode.BlacklightPortModeChanged += HandleConfiguredBlacklightPortModeChanged;
        }

        protected void HandleConfiguredDeviceTypeChanged()
        {
            try
            {
                // A null configured type is treated as the enum's default value.
                var configuredType = ConfiguredDeviceType.GetValueOrDefault();
                var handler = deviceTypeHandlers.GetHandler(configuredType);
                // No handler means nothing to configure, but the finally block still applies the
                // sample rate and raises the event.
                if (handler == null)
                    return;

                handler.HandleConfigurationOnPort(this);
            }
            finally
            {
                // Runs even if the handler throws, so hardware settings and listeners stay in step
                // with the new configured type.
                ApplySampleRateConfiguration();
                BlacklightPortDriver.InfoTrace.TraceEvent(TraceEventType.Information, 0, "Blacklight device configured at {0} changed to {1}.", SystemName, ConfiguredDeviceType);
                OnConfiguredDeviceTypeChanged ();
            }
        }

        protected override void OnInitControlComplete()
        {
            // Sample-rate settings are applied before the base completion step runs.
            ApplySampleRateConfiguration();
            base.OnInitControlComplete();
        }

        protected override void OnFinishInitComplete()
        {
            base.OnFinishInitComplete();
            // Runs after base initialisation so the configured port mode is available when the
            // device type is derived.
            UpdateConfiguredDeviceTypeBasedOnConfiguredMode();
        }

        /// <summary>
        /// Method that handles Detected Device Setting
        /// </summary>
        protected void HandleDetectedDeviceTypeChanged()
        {
            // Cleared first so a change between two real devices still toggles IsActive and
            // re-runs the detection handler.
            IsActive = false;

            // if we have detected some device type should set port to be active
            if (DetectedDeviceType != BlacklightDeviceType.None)
                IsActive = true;

            BlacklightPortDriver.InfoTrace.TraceEvent(TraceEventType.Information, 0, "Blacklight device detected at {0} changed to {1}.", SystemName, DetectedDeviceType);

            // raise detected changed event
            OnDetectedDeviceTypeChanged();
        }

        protected override void HandleIsActiveChanged()
        {
            if (IsActive)
            {
                // An unknown detected type with no handler turns the port back off, which
                // re-enters this method and applies the no-device handler.
                var handler = deviceTypeHandlers.GetHandler(DetectedDeviceType);
                if (handler == null)
                    IsActive = false;
                else
                    handler.HandleDetectionOnPort (this);
            }
            else
                UseNoDeviceHandler();

            base.HandleIsActiveChanged();
        }

        protected void UpdateConfiguredDeviceTypeBasedOnConfiguredMode()
        {
            // Only the Live family derives the configured type from the port mode; it needs
            // SetBlacklightPortModesProvider to have been called.
            if (!Options.Options.IsLiveFamily)
                return;

            switch (ConfiguredBlacklightPortMode.BlacklightPortMode)
            {
                // Concentrator mode keeps an X-Light concentrator when that is what is detected and
                // otherwise configures a Blacklight concentrator.
                case BlacklightPortMode.Concentrator: ConfiguredDeviceType = detectedDeviceType == BlacklightDeviceType.XLightConcentrator ? BlacklightDeviceType.XLightConcentrator : BlacklightDeviceType.BlacklightConcentrator; break;
                case BlacklightPortMode.BlacklightBridge: ConfiguredDeviceType = BlacklightDeviceType.BlacklightBridge; break;
                case BlacklightPortMode.XLightBridge: ConfiguredDeviceType = BlacklightDeviceType.XLightBridge; break;
                default: ConfiguredDeviceType = BlacklightDeviceType.None; break;
            }
        }

        void UpdateConfiguredDeviceType()
        {
            UpdateConfiguredDeviceTypeBasedOnConfiguredMode();
        }

        void UseNoDeviceHandler()
        {
            deviceTypeHandlers.GetHandler(BlacklightDeviceType.None).HandleDetectionOnPort(this);
        }

        public override void ConfigureRedundancy(bool redundancyEnabled, RedundancyScheme redundancyScheme)
        {
            ConfigureRedundancy(redundancyScheme, RedundancyRank.Main, redundancyEnabled);
        }

        void HandleHardwareSwitchChanges(object sender, EventArgs e)
        {
            // The port's fitted state mirrors the MADI driver's whenever its hardware switches
            // change.
            IsFitted = MadiOnBlacklight.IsFitted;
        }

        /// <summary>
        /// Gets the sample rate on the Blacklight IO.
        /// </summary>
        public SampleRate SampleRate
        {
            get 
            {
                var blacklightEnvironment = environment;
                if (blacklightEnvironment == null)
                    return SampleRate.NoSampleRate; 

                var sampleRate = blacklightEnvironment.SampleRateStatus.SampleRate;
                // With an environment present, a sample rate is expected to be known.
                PriroraAssert.Assert(sampleRate.HasValue);
                return sampleRate.Value; 
            }
        }

        /// <summary>
        /// Notifier of the Blacklight objects sample rate changing.
        /// </summary>
        public event EventHandler<SampleRateEventArgs> SampleRateChanged;

        /// <summary>
        /// Raise sample rate changed
        /// </summary>
        void OnSampleRateChanged()
        {
            EventHandler<SampleRateEventArgs> handler = SampleRateChanged;

            if (handler != null)
                handler(this, new SampleRateEventArgs(SampleRate));
        }

        /// <summary>
        /// Called when the Hardware Sample Rate changes.
        /// </summary>
        protected virtual void HandleSampleRateChanged()
        {
            ApplySampleRateConfiguration ();
            OnSampleRateChanged();
        }

        void ApplySampleRateConfiguration()
        {
            using (var imageAttribute = new BlacklightMadiConnectionManager(environment, MadiOnBlacklight, ConfiguredBlacklightPortMode, Trace))
            {
                // The current configuration is cleared before any new format is added, so a null
                // configured type leaves the port cleared.
                imageAttribute.RefreshTdmChannelConnectionStates(IndexInRange);

                if (ConfiguredDeviceType.HasValue)
                    imageAttribute.SetActiveMadiPorts(ConfiguredDeviceType.Value);
            }
        }

        public override string ToString()
        {
            var builder = new StringBuilder(base.ToString());
            builder.Append("[detected: ").Append(DetectedDeviceType).Append("]");
            var configuredType = ConfiguredDeviceType;
            if (configuredType.HasValue)
                builder.Append("[configured: ").Append(configuredType.Value).Append("]");

            return builder.ToString();
        }

        void HandleSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            HandleSampleRateChanged();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                    return;

                // Listeners are dropped before the environment subscription is released.
                SampleRateChanged = null;

                var configuredPortMode = ConfiguredBlacklightPortMode;
                if (configuredPortMode != null)
                    configuredPortMode.BlacklightPortModeChanged -= HandleConfiguredBlacklightPortModeChanged;

                var blacklightEnvironment = environment;
                if (blacklightEnvironment == null)
                    return;

                blacklightEnvironment.SampleRateStatus.SampleRateChanged -= HandleSampleRateChanged;
                // Clearing the field makes SampleRate return Unknown afterwards and stops a second
                // Dispose from unsubscribing again.
                environment = null;
            }
            finally
            {
                // Base disposal runs on every path, including the finalizer path and the early
                // returns.
                base.Dispose(disposing);
            }
        }

        void HandleConfiguredBlacklightPortModeChanged(object sender, EventArgs e)
        {
            UpdateConfiguredDeviceType();
        }
    }
}
