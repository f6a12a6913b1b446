/*
 * Passes hardware notifications on to Blacklight port drivers. StartHandlingUpdates always
 * subscribes to device-detection changes, and it subscribes to signal-lock and redundancy-status
 * updates only when the matching options are set. Each handler resolves the port driver from its
 * event and drops the event if the port is unsuitable. For accepted events it traces at
 * Information when enabled, stores the new state on the driver and refreshes the driver's
 * error-state monitor. The drivers manager supplies the redundancy mode, the partner ports and the
 * configured device types.
 */
using System.Diagnostics;
using Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight
{
    public sealed class BlacklightPortUpdatesHandler
    {
        #region Static Fields

        /// <summary>
        /// Static, so every instance writes to the same trace source.
        /// </summary>
        private static readonly TraceSource priroraTrace = new SeverityTraceSource("Blacklight.BlacklightPortUpdatesHandler");

        private readonly BlacklightPortDriversManager blacklightPortDriversManager;

        private readonly BlacklightDeviceDetectionAnnouncer deviceDetectionAnnouncer;

        /// <summary>
        /// Owned by this handler and exposed through SignalLockUpdateHandler so other code can feed
        /// lock changes into it; they reach this handler only after StartHandlingUpdates.
        /// </summary>
        private readonly HardwareRangeSignalLockUpdateHandler hardwareRangeSignalLockUpdateHandler = new HardwareRangeSignalLockUpdateHandler();

        public BlacklightPortUpdatesHandler(
            BlacklightPortDriversManager blacklightPortDriversManager, BlacklightDeviceDetectionAnnouncer deviceDetectionAnnouncer)
        {
            this.blacklightPortDriversManager = blacklightPortDriversManager;
            this.deviceDetectionAnnouncer = deviceDetectionAnnouncer;
        }

        #endregion

        #region Public Properties

        public HardwareRangeSignalLockUpdateHandler SignalLockUpdateHandler
        {
            get
            {
                return this.hardwareRangeSignalLockUpdateHandler;
            }
        }

        /// <summary>
        /// Read from the manager on every access; StartHandlingUpdates subscribes to whichever
        /// controller is returned at that moment.
        /// </summary>
        public RedundancyController RedundancyController
        {
            get
            {
                return this.blacklightPortDriversManager.RedundancyEnabledController;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Each call adds the handlers again, so calling it twice makes every update run twice.
        /// </summary>
        public void StartHandlingUpdates()
        {
            this.deviceDetectionAnnouncer.DetectedDeviceChanged += this.DeviceDetectionAnnouncer_DetectedDeviceChanged;
            if (Options.Options.SupportsBlacklightLockStatus)
            {
                this.SignalLockUpdateHandler.SignalLockStatusChanged += this.SignalLockUpdateHandler_SignalLockStatusChanged;
            }

            if (Options.Options.SupportsRedundantBlacklight)
            {
                this.RedundancyController.ReceivedUpdateFromHardware += this.RedundancyController_ReceivedUpdateFromHardware;
            }
        }

        #endregion

        #region Methods

        private void DeviceDetectionAnnouncer_DetectedDeviceChanged(
            object sender, BlacklightDeviceSpecificationEventArgs e)
        {
            var blacklightDeviceSpecification = e.BlacklightDeviceSpecification;

            // Lookup uses the redundancy rank and port index from the specification. The as-cast
            // gives null both for an unknown port and for a secondary driver, and both are
            // rejected below.
            var port =
                BlacklightPortDriversRegistry.GetPortByGlobalIndex(
                    blacklightDeviceSpecification.EnvironmentRedundancyRank,
                    blacklightDeviceSpecification.BlacklightPortIndex) as PrimaryBlacklightPortDriver;
            if (port == null)
            {
                priroraTrace.TraceEvent(TraceEventType.Error, 0, "DeviceDetectionAnnouncer_DetectedDeviceChanged {0}: invalid Blacklight port.", e);
                return;
            }

            // This check skips building the port description, which queries the configured device,
            // when Information tracing is off.
            if (priroraTrace.Switch.ShouldTrace(TraceEventType.Information))
            {
                priroraTrace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "DeviceDetectionAnnouncer_DetectedDeviceChanged {0} for {1} ({2}).",
                    blacklightDeviceSpecification,
                    this.FormatBlacklightPortAndBlacklightDevice(port),
                    this.BlacklightModeDescription());
            }

            // The detected type is stored before the monitor update so the device error state is
            // computed from the new type.
            port.DetectedDeviceType = blacklightDeviceSpecification.DeviceType;

            // Only a primary error-state monitor has a device error state, so any other kind of
            // monitor is left alone.
            var primaryBlacklightPortErrorStateMonitor = port.ErrorStateMonitor as PrimaryBlacklightPortErrorStateMonitor;
            if (primaryBlacklightPortErrorStateMonitor != null)
            {
                primaryBlacklightPortErrorStateMonitor.UpdateDeviceErrorState();
            }
        }

        /// <summary>
        /// Order: filter through HandleCommonUpdates, trace, store the lock status, then update the
        /// pair error and the configured-device error.
        /// </summary>
        private void SignalLockUpdateHandler_SignalLockStatusChanged(object sender, SignalLockEventArgs e)
        {
            BlacklightPortDriver port;
            if (!this.HandleCommonUpdates(e, out port))
            {
                return;
            }

            if (priroraTrace.Switch.ShouldTrace(TraceEventType.Information))
            {
                priroraTrace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "SignalLockUpdateHandler_SignalLockStatusChanged {0} for {1} ({2}).",
                    e,
                    this.FormatBlacklightPortAndBlacklightDevice(port),
                    this.BlacklightModeDescription());
            }

            // Send signal lock status to port
            port.LockStatus = e.Status;

            // Update signal lock error states
            if (port.ErrorStateMonitor != null)
            {
                // The pair check runs on every lock change while in redundant mode; both
                // partners get the same flag, true when their lock states differ.
                if (this.blacklightPortDriversManager.IsRedundancyEnabled)
                {
                    // Also check against Blacklight port partner.
                    var partner = BlacklightPortDriverHelpers.GetBlacklightPortDriverPartner(this.blacklightPortDriversManager, port);
                    // If no partner is found, the pair error flag keeps its previous value on both
                    // sides.
                    if (partner != null)
                    {
                        port.ErrorStateMonitor.LockStatusRedundancyPairErrorState =
                            partner.ErrorStateMonitor.LockStatusRedundancyPairErrorState =
                            port.LockStatus != partner.LockStatus;
                    }
                }

                // Update error if port lock status clashes with configured blacklight device type.
                var configuredDevice = BlacklightPortDriverHelpers.GetConfiguredDeviceForBlacklightPort(this.blacklightPortDriversManager, port);
                // This runs in both split and redundant mode, after the new lock status is stored,
                // so the clash check sees the current lock.
                port.ErrorStateMonitor.UpdateLockConfiguredErrorState(configuredDevice);
            }
        }

        /// <summary>
        /// Filter for lock updates. It returns false for an unknown port (traced as Error), for a
        /// secondary port while in split mode, and for a port whose configured device is None or
        /// internal. The out parameter is set even when it returns false.
        /// </summary>
        private bool HandleCommonUpdates(SignalLockEventArgs signalLockEventArgs, out BlacklightPortDriver blacklightPortDriver)
        {
            PriroraAssert.Assert(signalLockEventArgs != null, "signalLockEventArgs != null");

            blacklightPortDriver = BlacklightPortDriverHelpers.GetBlacklightPortDriver(signalLockEventArgs);
            if (blacklightPortDriver == null)
            {
                OnUpdateSkipped(signalLockEventArgs, "specified port is invalid", TraceEventType.Error);
                return false;
            }

            // In split mode only secondary ports are dropped; primary lock updates continue.
            if (BlacklightPortDriverHelpers.IsBlacklightInSplitMode(this.blacklightPortDriversManager))
            {
                if (blacklightPortDriver is SecondaryBlacklightPortDriver)
                {
                    OnUpdateSkipped(signalLockEventArgs, "port is secondary and system is in split mode", TraceEventType.Information);
                    return false;
                }
            }

            // No default branch, so every device type other than None and the two internal ones
            // passes.
            switch (BlacklightPortDriverHelpers.GetConfiguredDeviceForBlacklightPort(this.blacklightPortDriversManager, blacklightPortDriver))
            {
                case BlacklightDeviceType.None:
                    OnUpdateSkipped(signalLockEventArgs, "no device is configured", TraceEventType.Information);
                    return false;
                case BlacklightDeviceType.HCInternal:
                case BlacklightDeviceType.HcSrcInternal:
                    {
                        OnUpdateSkipped(signalLockEventArgs, "configured device is Internal", TraceEventType.Information);
                        return false;
                    }
            }

            return true;
        }

        /// <summary>
        /// The direct cast throws InvalidCastException if an accepted driver does not implement
        /// IHasRedundancy.
        /// </summary>
        private void RedundancyController_ReceivedUpdateFromHardware(object sender, RedundancyStatusEventArgs e)
        {
            BlacklightPortDriver port;
            if (!this.HandleCommonUpdates(e, out port))
            {
                return;
            }

            if (priroraTrace.Switch.ShouldTrace(TraceEventType.Information))
            {
                priroraTrace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "RedundancyController_ReceivedUpdateFromHardware {0} for {1} ({2}).",
                    e,
                    this.FormatBlacklightPortAndBlacklightDevice(port),
                    this.BlacklightModeDescription());
            }

            // Send redundancy status to port
            ((IHasRedundancy)port).UpdateRedundancyStatus(e.RedundancyStatus);
        }

        /// <summary>
        /// Unlike the lock overload, split mode drops every redundancy update, from primary and
        /// secondary ports alike.
        /// </summary>
        private bool HandleCommonUpdates(RedundancyStatusEventArgs e, out BlacklightPortDriver blacklightPortDriver)
        {
            PriroraAssert.Assert(e != null, "redundancyStatusEventArgs != null");

            blacklightPortDriver = BlacklightPortDriverHelpers.GetBlacklightPortDriver(e);
            if (blacklightPortDriver == null)
            {
                this.OnUpdateSkipped(e, "specified port is invalid", TraceEventType.Error);
                return false;
            }

            if (BlacklightPortDriverHelpers.IsBlacklightInSplitMode(this.blacklightPortDriversManager))
            {
                this.OnUpdateSkipped(e, "system is in split mode", TraceEventType.Information);
                return false;
            }

            switch (BlacklightPortDriverHelpers.GetConfiguredDeviceForBlacklightPort(this.blacklightPortDriversManager, blacklightPortDriver))
            {
                case BlacklightDeviceType.None:
                    this.OnUpdateSkipped(e, "no device is configured", TraceEventType.Information);
                    return false;
                case BlacklightDeviceType.HCInternal:
                case BlacklightDeviceType.HcSrcInternal:
                    {
                        this.OnUpdateSkipped(e, "configured device is Internal", TraceEventType.Information);
                        return false;
                    }
            }

            return true;
        }

        /// <summary>
        /// Reports "split" whenever redundancy is disabled on the manager.
        /// </summary>
        private string BlacklightModeDescription()
        {
            return "global Blacklight mode: " + (this.blacklightPortDriversManager.IsRedundancyEnabled ? "redundant" : "split");
        }

        /// <summary>
        /// Labels primary drivers "Main" and every other driver "Backup", then adds the index in
        /// range, the global index and the configured device.
        /// </summary>
        private string FormatBlacklightPortAndBlacklightDevice(BlacklightPortDriver port)
        {
            PriroraAssert.Assert(port != null, "port != null");

            return string.Format(
                "{0} port {1} (global index: {2}, configured device: {3})",
                port is PrimaryBlacklightPortDriver ? "Main" : "Backup",
                port.IndexInRange,
                port.GlobalIndex,
                BlacklightPortDriverHelpers.GetConfiguredDeviceForBlacklightPort(this.blacklightPortDriversManager, port));
        }

        /// <summary>
        /// Takes the shared base event type so both update kinds use it. It resolves the driver
        /// again from the event and traces nothing when no driver is found.
        /// </summary>
        private void OnUpdateSkipped(RedundantDspResourceEventArgs eventArgs, string reason, TraceEventType traceEventType = TraceEventType.Information)
        {
            PriroraAssert.Assert(eventArgs != null, "eventArgs != null");
            PriroraAssert.Assert(reason != null, "reason != null");

            // The trace level is checked before the driver lookup, so no lookup happens when the
            // level is off.
            if (priroraTrace.Switch.ShouldTrace(traceEventType) == false)
            {
                return;
            }

            var blacklightPortDriver = BlacklightPortDriverHelpers.GetBlacklightPortDriver(eventArgs);
            if (blacklightPortDriver == null)
            {
                return;
            }

            var blacklightPortType = blacklightPortDriver is PrimaryBlacklightPortDriver ? "Main" : "Backup";
            priroraTrace.TraceEvent(
                traceEventType,
                0,
                "Ignoring {0} on {1} port {2} because {3}.",
                eventArgs,
                blacklightPortType,
                blacklightPortDriver.IndexInRange,
                reason);
        }

        #endregion
    }
}
