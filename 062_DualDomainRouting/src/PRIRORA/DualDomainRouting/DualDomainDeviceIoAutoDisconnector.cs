namespace PRIRORA.DualDomainRouting
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using PRIRORA.UtilsLib;
    using TempestDante.IODevice;
    using TempestDante.IODevice.Routing;

    /// <summary>
    /// Applies the dual domain channels configuration of detected configured devices once they are ready for audio routing.
    /// </summary>
    public class DualDomainDeviceIoAutoDisconnector
    {
        /// <summary>
        /// Holds the <see cref="ISpecifiesDualDomainDevice"/> for every <see cref="DanteDeviceDriver"/>
        /// that is waiting for the <see cref="DanteRoutingDeviceHost"/> to become ready.
        /// </summary>
        private readonly Dictionary<DanteDeviceDriver, ISpecifiesDualDomainDevice> _pendingDeployments =
            new Dictionary<DanteDeviceDriver, ISpecifiesDualDomainDevice>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DualDomainDeviceIoAutoDisconnector"/> class.
        /// </summary>
        /// <param name="configuredDeviceDetector">The configured device detector.</param>
        public DualDomainDeviceIoAutoDisconnector(ConfiguredDeviceDetector configuredDeviceDetector)
        {
            // The detector must not be null, since both of its events are subscribed to straight
            // away.
            PriroraAssert.Assert(configuredDeviceDetector != null, "configuredDeviceDetector != null");

            configuredDeviceDetector.DetectedConfiguredDevice += this.ProcessConfiguredDeviceDetection;
            configuredDeviceDetector.PreConfiguredDeviceRemoved += this.ProcessPreConfiguredDeviceRemoved;
        }

        /// <summary>
        /// Processes the configured device detection.
        /// </summary>
        /// <param name="sender">The command source that raised the event.</param>
        /// <param name="e">The <see cref="ConfiguredDualDomainDeviceEventArgs"/> instance containing the event data.</param>
        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1506:AvoidExcessiveClassCoupling",
            Justification = "Need access to roles of several classes.")]
        private void ProcessConfiguredDeviceDetection(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            // When the host is not yet ready, the configuration waits in the pending map and is
            // applied from the ReadyForAudioRouting handler.
            var danteDeviceDriver = e.DanteDevice;
            var dualDomainDeviceConfiguration = e.DeviceConfiguration;
            var danteRoutingDeviceHost = danteDeviceDriver.DanteRoutingDeviceHost;
            // The handler is attached before readiness is checked, so a host that becomes ready
            // between the check and the store still raises the event to this handler.
            danteRoutingDeviceHost.ReadyForAudioRouting += this.ApplyDualDomainChannelsConfigurationAfterDelay;

            if (!danteRoutingDeviceHost.IsReadyForAudioRouting)
            {
                lock (this._pendingDeployments)
                {
                    // The indexer overwrites any earlier entry, so a device detected twice keeps
                    // only the latest configuration.
                    this._pendingDeployments[danteDeviceDriver] = dualDomainDeviceConfiguration;
                }

                if (!danteRoutingDeviceHost.IsReadyForAudioRouting)
                {
                    return;
                }

                // The host became ready before the entry was stored, so the entry is taken back
                // here unless the ready handler has already applied it.
                lock (this._pendingDeployments)
                {
                    if (!this._pendingDeployments.Remove(danteDeviceDriver))
                    {
                        return;
                    }
                }
            }

            // The host is already ready, so the handler is detached again and the configuration is
            // applied at once instead of being queued.
            danteRoutingDeviceHost.ReadyForAudioRouting -= this.ApplyDualDomainChannelsConfigurationAfterDelay;
            danteDeviceDriver.ApplyDualDomainChannelsConfiguration(dualDomainDeviceConfiguration);
        }

        /// <summary>
        /// Processes the pre configured device removed event.
        /// </summary>
        /// <param name="sender">The command source that raised the event.</param>
        /// <param name="e">The <see cref="DanteDeviceEventArgs" /> instance containing the event data.</param>
        private void ProcessPreConfiguredDeviceRemoved(object sender, DanteDeviceEventArgs e)
        {
            lock (this._pendingDeployments)
            {
                // Removing a device that is not pending does nothing. After removal, a later ready
                // event finds no entry and returns without applying anything.
                this._pendingDeployments.Remove(e.DanteDevice);
            }
        }

        /// <summary>
        /// Applies the dual domain channels configuration after delay.
        /// </summary>
        /// <param name="sender">The command source that raised the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ApplyDualDomainChannelsConfigurationAfterDelay(object sender, EventArgs e)
        {
            // The sender is always a DanteRoutingDeviceHost here, because this handler is only
            // attached to that event.
            var danteRoutingDeviceHost = (DanteRoutingDeviceHost)sender;
            // The handler is detached first, so each subscription applies a configuration at most
            // once.
            danteRoutingDeviceHost.ReadyForAudioRouting -= this.ApplyDualDomainChannelsConfigurationAfterDelay;

            var danteDeviceDriver = danteRoutingDeviceHost.DeviceDriver;
            ISpecifiesDualDomainDevice dualDomainChannelsConfiguration;
            lock (this._pendingDeployments)
            {
                // There is no entry when the device was removed, or when its configuration was
                // applied directly at detection.
                if (!this._pendingDeployments.TryGetValue(danteDeviceDriver, out dualDomainChannelsConfiguration))
                {
                    return;
                }

                // The entry is removed while the lock is held, so two ready events cannot both
                // apply the same configuration.
                this._pendingDeployments.Remove(danteDeviceDriver);
            }

            // The configuration is applied outside the lock, so the device call never blocks
            // detection or removal.
            danteDeviceDriver.ApplyDualDomainChannelsConfiguration(dualDomainChannelsConfiguration);
        }
    }
}
