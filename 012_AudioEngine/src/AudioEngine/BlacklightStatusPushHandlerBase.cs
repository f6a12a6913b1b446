/*
 * Keeps the latest Blacklight status for each DSP redundancy rank and regular port, adds the
 * matching HC device status to it, and raises BlacklightDeviceStatusChanged. A derived class
 * parses incoming messages and calls StoreDeviceStatus, which stores the status and then populates
 * and announces it. Separately, each change event from the owned HcDeviceStatusPushHandler
 * re-announces the stored Blacklight status for that rank and port. Both dictionaries are keyed by
 * regular port numbers, so the same RankAndPort finds matching entries. syncRoot guards the status
 * dictionary and the fields copied from the HC status, and events are raised outside the lock.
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
    internal abstract class BlacklightStatusPushHandlerBase : IAnnouncesBlacklightHardwareStatusChanges
    {
        /// <summary>
        /// Holds one entry per rank and regular port; a newer status for the same key replaces the
        /// old one.
        /// </summary>
        private readonly Dictionary<RankAndPort, BlacklightDeviceStatus> deviceStatuses;

        private readonly HcDeviceStatusPushHandler hcDeviceStatusPushHandler;

        private readonly DspConnections dspConnections;

        /// <summary>
        /// Count of regular Blacklight port indices; derived handlers loop over this many ports in
        /// each message.
        /// </summary>
        public static readonly int NumBlacklightPorts = AssignerRegularityHelper.NumRegulars(AssignerRegularity.BlacklightDevicePortIndex);

        private static readonly TraceSource Log = new SeverityTraceSource("AudioEngine.IO.BlacklightStatusPushHandler");

        private readonly object syncRoot = new object();

        protected DspConnections DspConnections => dspConnections;

        internal BlacklightStatusPushHandlerBase(DspConnections dspConnections, HashSet<HcDeviceType> supportedHcDeviceTypes)
        {
            this.dspConnections = dspConnections;
            deviceStatuses = new Dictionary<RankAndPort, BlacklightDeviceStatus>();
            // The HC handler is created and subscribed before the derived constructor runs, so HC
            // change events can arrive before any Blacklight status is stored;
            // OnHcDeviceStatusChanged then finds no entry and returns.
            hcDeviceStatusPushHandler = new HcDeviceStatusPushHandler(DspConnections, supportedHcDeviceTypes);
            hcDeviceStatusPushHandler.DeviceStatusChanged += OnHcDeviceStatusChanged;
        }

        internal abstract void OnBlacklightStatusMessage(TemplateSet message);

        protected void StoreDeviceStatus(BlacklightDeviceStatus deviceStatus)
        {
            PriroraAssert.Assert(deviceStatus != null, "deviceStatus is null");
            // The raw port index is converted to its regular number so the key matches the ones
            // the HC handler uses.
            int port = AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightDevicePortIndex,
                deviceStatus.BlacklightPortIndex);
            RedundancyRank dspCoreRedundancyRank = deviceStatus.DspCoreRedundancyRank;
            RankAndPort key = new RankAndPort(dspCoreRedundancyRank, port);
            lock (syncRoot)
            {
                deviceStatuses[key] = deviceStatus;
            }
            // Announcing happens outside the lock; the object stored in the dictionary is later
            // changed in place by PopulateHcDeviceStatus.
            DetermineAndAnnounceBlacklightStatus(deviceStatus);
        }

        private void DetermineAndAnnounceBlacklightStatus(BlacklightDeviceStatus deviceStatus)
        {
            PriroraAssert.Assert(deviceStatus != null, "deviceStatus is null.");
            // Without an HC status for this rank and port nothing is announced, for example for
            // Secondary when redundant DSP is not supported.
            if (!PopulateHcDeviceStatus(deviceStatus))
            {
                return;
            }
            Log.TraceInformation("DetermineAndAnnounceBlacklightStatus({0})", deviceStatus);
            BlacklightDeviceType? deviceType = deviceStatus.DeviceType;
            // DeviceType can still be null after population; that case is logged as an error and
            // no event is raised.
            if (!deviceType.HasValue)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "DetermineAndAnnounceBlacklightStatus({0}) failed to determine BL device type.", deviceStatus);
            }
            else
            {
                Log.TraceEvent(TraceEventType.Information, 0,
                    $"Sending Detected HC Device Type: {deviceType} to listeners.");
                OnBlacklightDeviceStatusChanged(new BlacklightDeviceStatusEventArgs(deviceStatus));
            }
        }

        /// <summary>
        /// Returns null when the HC handler has no entry for the rank and port.
        /// </summary>
        internal SampleRateStatus GetSampleRateStatus(RedundancyRank rank, int port)
        {
            HcDeviceStatus hcDeviceStatus = hcDeviceStatusPushHandler.GetDeviceStatus(rank, port);
            if (hcDeviceStatus == null)
            {
                return null;
            }
            return hcDeviceStatus.SampleRateStatus;
        }

        private bool PopulateHcDeviceStatus(BlacklightDeviceStatus deviceStatus)
        {
            PriroraAssert.Assert(deviceStatus != null, "deviceStatus is null.");
            RedundancyRank dspCoreRedundancyRank = deviceStatus.DspCoreRedundancyRank;
            int num = AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightDevicePortIndex,
                deviceStatus.BlacklightPortIndex);
            HcDeviceStatus hcDeviceStatus = hcDeviceStatusPushHandler.GetDeviceStatus(dspCoreRedundancyRank, num);
            if (hcDeviceStatus == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Could not get a HcDeviceStatus for Blacklight port {0}",
                    num);
                return false;
            }
            // The copy is made under syncRoot because the same status object can be populated from
            // both the message path and the HC change path.
            lock (syncRoot)
            {
                deviceStatus.DanteSampleRateStatus = hcDeviceStatus.SampleRateStatus;
                deviceStatus.HcType = hcDeviceStatus.HcDeviceType;
                deviceStatus.MacAddress = hcDeviceStatus.MacAddress;
            }
            return true;
        }

        private void OnHcDeviceStatusChanged(object sender, HcDeviceStatusChangedEventArgs e)
        {
            BlacklightDeviceStatus blacklightDeviceStatus;
            lock (syncRoot)
            {
                // A change for a rank and port with no stored Blacklight status is ignored; that
                // port is populated once StoreDeviceStatus runs for it.
                if (!deviceStatuses.TryGetValue(e.RankAndPort, out blacklightDeviceStatus))
                {
                    return;
                }
            }
            if (blacklightDeviceStatus != null)
            {
                DetermineAndAnnounceBlacklightStatus(blacklightDeviceStatus);
            }
        }

        public event EventHandler<BlacklightDeviceStatusEventArgs> BlacklightDeviceStatusChanged;

        private void OnBlacklightDeviceStatusChanged(BlacklightDeviceStatusEventArgs e)
        {
            BlacklightDeviceStatusChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Used as a dictionary key without Equals or GetHashCode overrides, so equality is the
        /// default value-type comparison of rank and port.
        /// </summary>
        internal struct RankAndPort
        {
            private readonly RedundancyRank rank;
            private readonly int port;

            public RankAndPort(RedundancyRank rank, int port)
            {
                this.rank = rank;
                this.port = port;
            }

            public RedundancyRank RedundancyRank => rank;

            public int BlacklightPortNumber => port;
        }

        internal class HcDeviceStatusChangedEventArgs : EventArgs
        {
            private readonly RankAndPort rankAndPort;

            public HcDeviceStatusChangedEventArgs(RankAndPort rankAndPort)
            {
                this.rankAndPort = rankAndPort;
            }

            public HcDeviceStatusChangedEventArgs(RedundancyRank rank, int port)
            {
                rankAndPort = new RankAndPort(rank, port);
            }

            public RankAndPort RankAndPort => rankAndPort;
        }
    }
}
