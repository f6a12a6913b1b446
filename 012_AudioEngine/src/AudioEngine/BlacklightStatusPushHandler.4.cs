/*
 * Caches the latest Blacklight device status per redundancy rank and port, completes it with HC
 * data held by a DeploymentQueue, and announces it. Subclasses parse DSP messages and call
 * QueueMessage, which stores the status under a lock and then announces it outside the lock. The
 * queue's HcDeviceStatusChanged event re-announces a cached status whenever HC data for that path
 * changes. An announcement only happens once an HC entry exists for the path and a device type can
 * be determined.
 */
using PRIRORA.NetworkTypes.Redundancy;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Connection;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace AudioEngine
{
    /// <summary>
    ///  Maintains a dictionary of BlacklightDeviceStatus'es, each identified by a struct which
    ///  identifies its redundancy rank and port number.
    ///  The statuses are updated in response to status messages received from
    ///  the DSP, completed with the HC device status held by a DeploymentQueue and
    ///  announced to listeners.
    ///  
    ///  Exposes a method which can be used by other classes to determine the
    ///  sample rate status of a HC device.
    /// </summary>
    internal abstract class BlacklightStatusPushHandler : IAnnouncesBlacklightHardwareStatusChanges
    {
        /// <summary>
        /// Taken from the card regularity, the same source DeploymentQueue uses for its port list.
        /// </summary>
        public static readonly int NumberOfBlacklightCards = AssignerRegularityHelper.NumRegulars(AssignerRegularity.Card);

        /// <summary>
        /// Each subclass registers this as its DSP message callback and feeds QueueMessage from it.
        /// </summary>
        internal abstract void HandleHCDeviceStatusMessage(RxMessage message);

        private static readonly TraceSource Log = new SeverityTraceSource("AudioEngine.IO.BlacklightStatusPushHandler");

        /// <summary>
        /// Raised synchronously, either from a subclass's message handling or from the
        /// DeploymentQueue's change event.
        /// </summary>
        public event EventHandler<BlacklightDeviceStatusEventArgs> BlacklightDeviceStatusChanged;

        // device status cache
        private readonly Dictionary<PathInfo, BlacklightDeviceStatus> deviceStatuses;

        /// <summary>
        /// Guards only the dictionary, and announcing happens after the lock is released, so event
        /// handlers never run while it is held.
        /// </summary>
        private readonly object deviceStatusesLock = new object();

        private readonly DeploymentQueue deviceStatusDeploymentCallback;

        private readonly DspConnections dspConnections;

        protected DspConnections DspConnections => dspConnections;

        internal BlacklightStatusPushHandler(DspConnections dspConnections)
        {
            this.dspConnections = dspConnections;

            this.deviceStatuses = new Dictionary<PathInfo, BlacklightDeviceStatus>();
            // The queue registers its own DSP callback. Subscribing here makes later HC changes
            // re-announce statuses already cached.
            this.deviceStatusDeploymentCallback = new DeploymentQueue(this.DspConnections);
            this.deviceStatusDeploymentCallback.HcDeviceStatusChanged += this.HandleHcDeviceStatusChanged;
        }

        protected void QueueMessage(BlacklightDeviceStatus deviceStatus)
        {
            // The port index is converted to a regular number, the same conversion
            // ProcessDeviceStatus uses for the queue lookup, so both keys agree.
            int regularPortNumber = AssignerRegularityHelper.ToRegular(AssignerRegularity.Card, deviceStatus.BlacklightPortIndex);
            RedundancyRank rank = deviceStatus.DspCoreRedundancyRank;
            PathInfo pathInfo = new PathInfo(rank, regularPortNumber);

            lock (this.deviceStatusesLock)
            {
                // A newer status for the same rank and port replaces the earlier one.
                this.deviceStatuses[pathInfo] = deviceStatus;
            }

            DetermineAndAnnounceBlacklightStatus(deviceStatus);
        }

        private void DetermineAndAnnounceBlacklightStatus(BlacklightDeviceStatus deviceStatus)
        {
            // Nothing is announced when no HC entry exists for this path.
            if (!ProcessDeviceStatus(deviceStatus))
            {
                return;
            }

            Log.TraceInformation($"DetermineAndAnnounceBlacklightStatus({deviceStatus})");

            BlacklightDeviceType? deviceType = deviceStatus.DeviceType;
            // A status whose device type cannot be determined is logged and not sent to listeners.
            if (!deviceType.HasValue)
            {
                Log.TraceEvent(
                   TraceEventType.Error,
                   0,
                   $"DetermineAndAnnounceBlacklightStatus({deviceStatus}) failed to determine BL device type.");
                return;
            }

            Log.TraceEvent(
                TraceEventType.Information,
                0,
                $"Sending Detected HC Device Type: {deviceType} to listeners.");

            OnBlacklightDeviceStatusChanged(new BlacklightDeviceStatusEventArgs(deviceStatus));
        }

        internal SampleRateStatus GetSampleRateStatus(RedundancyRank rank, int port)
        {
            // Returns null when the queue holds no entry for this rank and port.
            HcDeviceStatus deviceStatus = this.deviceStatusDeploymentCallback.GetHcDeviceStatus(rank, port);
            return deviceStatus?.SampleRateStatus;
        }

        /// <summary>
        /// Updates the device's SRC, HC type and MAC address status.
        /// Returns true if completed successfully, false if failed at any point.</summary>
        private bool ProcessDeviceStatus(BlacklightDeviceStatus deviceStatus)
        {
            RedundancyRank rank = deviceStatus.DspCoreRedundancyRank;
            int port = AssignerRegularityHelper.ToRegular(AssignerRegularity.Card, deviceStatus.BlacklightPortIndex);
            // HC entries exist only for the rank and port pairs the queue seeded at construction,
            // so other pairs yield null here.
            HcDeviceStatus hcDeviceStatus = this.deviceStatusDeploymentCallback.GetHcDeviceStatus(rank, port);

            if (hcDeviceStatus == null)
            {
                Log.TraceEvent(
                   TraceEventType.Error,
                   0,
                   $"Could not get a HcDeviceStatus for Blacklight port {port}");
                return false;
            }

            // Sample rate, HC type and MAC address are copied in before the status is announced.
            deviceStatus.DanteSampleRateStatus = hcDeviceStatus.SampleRateStatus;
            deviceStatus.HcType = hcDeviceStatus.HcDeviceType;
            deviceStatus.MacAddress = hcDeviceStatus.MacAddress;

            return true;
        }

        private void HandleHcDeviceStatusChanged(object sender, HcDeviceStatusChangedEventArgs e)
        {
            BlacklightDeviceStatus deviceStatusToUpdate;
            lock (this.deviceStatusesLock)
            {
                // The event arrives for any seeded path, including ones for which no status
                // message has been queued yet; those are ignored.
                if (!this.deviceStatuses.TryGetValue(e.RankAndPort, out deviceStatusToUpdate))
                {
                    // No device status yet
                    return;
                }
            }

            // update the device's SRC and/or HC type and announce it
            if (deviceStatusToUpdate != null)
            {
                this.DetermineAndAnnounceBlacklightStatus(deviceStatusToUpdate);
            }
        }

        /// <summary>
        /// Dictionary key for both this class and DeploymentQueue. Two values with the same rank
        /// and port are equal keys under default value-type equality.
        /// </summary>
        internal struct PathInfo
        {
            private readonly RedundancyRank redundancyRank;
            private readonly int blacklightPortNumber;

            public PathInfo(RedundancyRank redundancyRank, int blacklightPortNumber)
            {
                this.redundancyRank = redundancyRank;
                this.blacklightPortNumber = blacklightPortNumber;
            }

            public RedundancyRank RedundancyRank => this.redundancyRank;

            public int BlacklightPortNumber => this.blacklightPortNumber;
        }

        private void OnBlacklightDeviceStatusChanged(BlacklightDeviceStatusEventArgs e)
        {
            this.BlacklightDeviceStatusChanged?.Invoke(this, e);
        }

        internal class HcDeviceStatusChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Used with a key already built elsewhere, whereas the other constructor builds it
            /// from rank and port.
            /// </summary>
            public HcDeviceStatusChangedEventArgs(PathInfo rankAndPort)
            {
                this.RankAndPort = rankAndPort;
            }

            public HcDeviceStatusChangedEventArgs(RedundancyRank redundancyRank, int blacklightPortNumber)
            {
                this.RankAndPort = new PathInfo(redundancyRank, blacklightPortNumber);
            }

            // The rank and port the status applies to
            public PathInfo RankAndPort { get; }
        }
    }
}
