/*
 * Keeps the latest BlacklightDeviceStatus for each redundancy rank and port, and announces it
 * through BlacklightDeviceStatusChanged. An announcement starts on one of two paths: a derived
 * class calls ReplacePage with a freshly parsed status, or RegistryList raises colorEnabled for a
 * rank and port whose status is already stored. On both paths the status is first filled with the
 * sample rate, HC type and MAC address from RegistryList. If RegistryList has no entry, or
 * DeviceType does not resolve, nothing is announced. lockObject guards the dictionary and the
 * filling, and events are raised outside it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal abstract class BlacklightHardwareStatusPushHandler : IAnnouncesBlacklightHardwareStatusChanges
    {
        /// <summary>
        /// Immutable key that pairs a redundancy rank with a port number. As a struct it compares
        /// by field values, so the same rank and port always find the same dictionary entry.
        /// </summary>
        internal struct NetworkFactory
        {
            private readonly RedundancyRank redundancyRank;
            private readonly int blacklightPortNumber;

            public NetworkFactory(RedundancyRank redundancyRank, int blacklightPortNumber)
            {
                this.redundancyRank = redundancyRank;
                this.blacklightPortNumber = blacklightPortNumber;
            }

            public RedundancyRank RedundancyRank
            {
                get
                {
                    return redundancyRank;
                }
            }

            public int BlacklightPortNumber
            {
                get
                {
                    return blacklightPortNumber;
                }
            }
        }

        /// <summary>
        /// Event argument that carries the rank and port whose HC device status changed.
        /// HandleHcDeviceStatusChanged uses it as the lookup key.
        /// </summary>
        internal class ConditionProvider : EventArgs
        {
            private readonly NetworkFactory rankAndPort;

            public ConditionProvider(NetworkFactory rankAndPort)
            {
                this.rankAndPort = rankAndPort;
            }

            public ConditionProvider(RedundancyRank redundancyRank, int blacklightPortNumber)
            {
                rankAndPort = new NetworkFactory(redundancyRank, blacklightPortNumber);
            }

            public NetworkFactory RankAndPort
            {
                get
                {
                    return rankAndPort;
                }
            }
        }
        /// <summary>
        /// Number of ports on a Blacklight card. Derived classes use it as the loop bound when
        /// parsing a message.
        /// </summary>
        public static readonly int nameToken = AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerBlacklightCard);
        private static readonly TraceSource traceSource = new SeverityTraceSource("AudioEngine.IO.BlacklightStatusPushHandler");
        private readonly object lockObject = new object();
        /// <summary>
        /// Latest status for each rank and port. ReplacePage writes it and
        /// HandleHcDeviceStatusChanged reads it, both under lockObject.
        /// </summary>
        private readonly Dictionary<NetworkFactory, BlacklightDeviceStatus> deviceStatuses;
        private readonly RegistryList registryList;
        private readonly DspConnections dspConnections;

        internal BlacklightHardwareStatusPushHandler(DspConnections dspConnections, HashSet<HcDeviceType> enabledTypes)
        {
            this.dspConnections = dspConnections;
            deviceStatuses = new Dictionary<NetworkFactory, BlacklightDeviceStatus>();
            registryList = new RegistryList(DspConnections, enabledTypes);
            // This subscription lets registry changes re-announce stored statuses without a new
            // push message.
            registryList.colorEnabled += HandleHcDeviceStatusChanged;
        }

        internal abstract void DeployCommand(ConnectionConverter receivedMessage);

        protected DspConnections DspConnections
        {
            get
            {
                return dspConnections;
            }
        }

        /// <summary>
        /// Updates stored Blacklight device status and pushes out status events.
        /// </summary>
        /// <param name="blacklightDeviceStatus">Device status for specific Blacklight port. (Provides all fields)</param>
        protected void ReplacePage(BlacklightDeviceStatus blacklightDeviceStatus)
        {
            PriroraAssert.Assert(blacklightDeviceStatus != null, "deviceStatus is null");

            // The key uses the port index converted by ToRegular, the same conversion
            // PopulateHcDeviceStatus uses for its RegistryList query.
            var portNumber = AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBlacklightCard, blacklightDeviceStatus.BlacklightPortIndex);
            var rank = blacklightDeviceStatus.DspCoreRedundancyRank;
            var rankAndPort = new NetworkFactory(rank, portNumber);

            lock (lockObject)
            {
                // A later status for the same rank and port replaces the earlier one.
                deviceStatuses[rankAndPort] = blacklightDeviceStatus;
            }

            DetermineAndAnnounceBlacklightStatus(BlacklightDeviceStatusEventSource.BlacklightPushStatus, blacklightDeviceStatus);
        }

        private void DetermineAndAnnounceBlacklightStatus(BlacklightDeviceStatusEventSource eventSource, BlacklightDeviceStatus deviceStatus)
        {
            PriroraAssert.Assert(Enum.IsDefined(typeof(BlacklightDeviceStatusEventSource), eventSource), string.Format("eventSource {0} is not defined.", eventSource));
            PriroraAssert.Assert(eventSource != BlacklightDeviceStatusEventSource.Unknown, "eventSource is Unknown.");
            PriroraAssert.Assert(deviceStatus != null, "deviceStatus is null.");

            // Without RegistryList data the status stays stored, but no event is raised.
            if (!PopulateHcDeviceStatus(deviceStatus))
            {
                return;
            }

            traceSource.TraceInformation("DetermineAndAnnounceBlacklightStatus({0})", deviceStatus);

            var deviceType = deviceStatus.DeviceType;
            // DeviceType is read only after the HC fields are filled. A null result ends the call
            // with an error trace and no event.
            if (deviceType == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "DetermineAndAnnounceBlacklightStatus({0}) failed to determine BL device type.", deviceStatus);
                return;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, string.Format("Sending Detected HC Device Type: {0} to listeners.", deviceType));

            OnBlacklightDeviceStatusChanged(new BlacklightDeviceStatusEventArgs(eventSource, deviceStatus));
        }

        internal SampleRateStatus GetSampleRateStatus(RedundancyRank redundancyRank, int nodePort)
        {
            // Returns null when RegistryList has no entry for this rank and port.
            return registryList.QuoteActivity(redundancyRank, nodePort)?.SampleRateStatus;
        }

        private bool PopulateHcDeviceStatus(BlacklightDeviceStatus deviceStatus)
        {
            PriroraAssert.Assert(deviceStatus != null, "deviceStatus is null.");

            var redundancyRank = deviceStatus.DspCoreRedundancyRank;
            var nodePort = AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBlacklightCard, deviceStatus.BlacklightPortIndex);

            var hcDeviceStatus = registryList.QuoteActivity(redundancyRank, nodePort);
            if (hcDeviceStatus == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Could not get a HcDeviceStatus for Blacklight port {0}", nodePort);
                return false;
            }

            lock (lockObject)
            {
                // Writes into the same object held in deviceStatuses, so the stored status also
                // carries these fields.
                deviceStatus.DanteSampleRateStatus = hcDeviceStatus.SampleRateStatus;
                deviceStatus.HcType = hcDeviceStatus.HcDeviceType;
                deviceStatus.MacAddress = hcDeviceStatus.MacAddress;
            }
            return true;
        }

        private void HandleHcDeviceStatusChanged(object sender, ConditionProvider e)
        {
            BlacklightDeviceStatus deviceStatus;

            lock (lockObject)
            {
                // Only ports that have had a status pushed through ReplacePage are re-announced;
                // all other ports are ignored.
                if (!deviceStatuses.TryGetValue(e.RankAndPort, out deviceStatus))
                {
                    return;
                }
            }

            // The announcement runs after the lock is released, so listeners never run while
            // lockObject is held.
            if (deviceStatus != null)
            {
                DetermineAndAnnounceBlacklightStatus(BlacklightDeviceStatusEventSource.HcPushStatus, deviceStatus);
            }
        }

        public event EventHandler<BlacklightDeviceStatusEventArgs> BlacklightDeviceStatusChanged;

        private void OnBlacklightDeviceStatusChanged(BlacklightDeviceStatusEventArgs e)
        {
            // Copying the delegate first means that a listener removed on another thread between
            // the check and the call cannot cause a null invoke.
            var blacklightDeviceStatusChanged = BlacklightDeviceStatusChanged;
            blacklightDeviceStatusChanged?.Invoke(this, e);
        }
    }
}
