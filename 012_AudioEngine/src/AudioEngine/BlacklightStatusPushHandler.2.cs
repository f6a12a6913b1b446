/*
 * Keeps the latest BlacklightDeviceStatus for each redundancy rank and port, fills it with sample
 * rate, hardware type and MAC address from hcStatusTracker, and raises
 * BlacklightDeviceStatusChanged. A subclass parses a DSP message and calls UpdateDeviceStatus,
 * which stores the record and announces it; the tracker's firstPath event reruns the announcement
 * for a record already stored. An announcement needs a tracker entry for the key and a DeviceType
 * value, otherwise it stops with an error trace. statusLock guards the dictionary and the fields
 * copied into records, and listeners are called outside the lock.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Diagnostics;

namespace AudioEngine
{
    internal abstract class BlacklightStatusPushHandler : IAnnouncesBlacklightHardwareStatusChanges
    {
        /// <summary>
        /// Keyed by rank and converted port number; RankPortKey has no Equals override, so the
        /// default struct equality compares both fields.
        /// </summary>
        private readonly Dictionary<RankPortKey, BlacklightDeviceStatus> deviceStatuses;

        private readonly ImageTree hcStatusTracker;

        private readonly DspConnections dspConnections;

        public event System.EventHandler<BlacklightDeviceStatusEventArgs> BlacklightDeviceStatusChanged;

        /// <summary>
        ///     Handles a Blacklight status message received from the DSP.
        /// </summary>
        /// <param name="message">The received message.</param>
        internal abstract void OnBlacklightStatusMessage(ActivityInvoker message);

        /// <summary>
        /// Value type used as the dictionary key and carried by PortStatusChangedEventArgs, so a
        /// tracker notification finds the record stored by UpdateDeviceStatus only when both use
        /// the same converted port number.
        /// </summary>
        internal struct RankPortKey
        {
            private readonly RedundancyRank rank;

            private readonly int portNumber;

            public RankPortKey(RedundancyRank rank, int portNumber)
            {
                this.rank = rank;
                this.portNumber = portNumber;
            }

            public RedundancyRank RedundancyRank => rank;

            public int BlacklightPortNumber => portNumber;
        }

        internal class PortStatusChangedEventArgs : System.EventArgs
        {
            private readonly RankPortKey rankAndPort;

            public PortStatusChangedEventArgs(RankPortKey rankAndPort)
            {
                this.rankAndPort = rankAndPort;
            }

            public PortStatusChangedEventArgs(RedundancyRank rank, int portNumber)
            {
                this.rankAndPort = new RankPortKey(rank, portNumber);
            }

            public RankPortKey RankAndPort => rankAndPort;
        }

        /// <summary>
        /// Shared by the DSP message path and the tracker event path for the dictionary and for the
        /// copy of tracker values into a stored record.
        /// </summary>
        private readonly object statusLock = new object();

        public static readonly int BlacklightPortCount = AssignerRegularityHelper.NumRegulars(AssignerRegularity.UltraShort);

        private static readonly TraceSource trace = new SeverityTraceSource("AudioEngine.IO.BlacklightStatusPushHandler");

        internal BlacklightStatusPushHandler(DspConnections dspConnections, HashSet<HcDeviceType> deviceTypes)
        {
            this.dspConnections = dspConnections;
            deviceStatuses = new Dictionary<RankPortKey, BlacklightDeviceStatus>();
            hcStatusTracker = new ImageTree(DspConnections, deviceTypes);
            // Second path into the announcement: tracker changes are matched to stored records in
            // OnHcDeviceStatusChanged.
            hcStatusTracker.firstPath += OnHcDeviceStatusChanged;
        }

        /// <summary>
        ///     Gets the Dsp Connection for this session
        /// </summary>
        protected DspConnections DspConnections => dspConnections;

        /// <summary>
        ///     Ensures the given device is in our set of online Blacklight devices, updating the record as required.
        /// </summary>
        /// <param name="deviceStatus">The new Blacklight device.</param>
        protected void UpdateDeviceStatus(BlacklightDeviceStatus deviceStatus)
        {
            PriroraAssert.Assert(deviceStatus != null, "deviceStatus is null");
            // Same conversion as in UpdateFromHcDeviceStatus, so the stored key and the tracker
            // lookup refer to the same port.
            int portNumber = AssignerRegularityHelper.ToRegular(AssignerRegularity.UltraShort, deviceStatus.BlacklightPortIndex);
            RedundancyRank rank = deviceStatus.DspCoreRedundancyRank;
            RankPortKey key = new RankPortKey(rank, portNumber);
            lock (statusLock)
            {
                // Replaces any earlier record for the key. The stored instance is the one later
                // filled from the tracker and handed to listeners, so listeners see later field
                // changes made on it.
                deviceStatuses[key] = deviceStatus;
            }
            // Called after leaving the lock, so event handlers never run while statusLock is held.
            DetermineAndAnnounceBlacklightStatus(deviceStatus);
        }

        /// <summary>
        ///     Determines our current Blacklight status, fires an event if our current data is not the same as the previously
        ///     announced information.
        /// </summary>
        private void DetermineAndAnnounceBlacklightStatus(BlacklightDeviceStatus deviceStatus)
        {
            PriroraAssert.Assert(deviceStatus != null, "deviceStatus is null.");
            // No tracker entry for the port means no event; the record stays stored and can be
            // announced when the tracker later raises firstPath for that key.
            if (!UpdateFromHcDeviceStatus(deviceStatus))
            {
                return;
            }
            trace.TraceInformation("DetermineAndAnnounceBlacklightStatus({0})", deviceStatus);
            var deviceType = deviceStatus.DeviceType;
            // DeviceType is read after the tracker values were copied in; when it has no value no
            // event is raised.
            if (!deviceType.HasValue)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "DetermineAndAnnounceBlacklightStatus({0}) failed to determine BL device type.", deviceStatus);
                return;
            }
            trace.TraceEvent(TraceEventType.Information, 0, $"Sending Detected HC Device Type: {deviceType} to listeners.");
            // Raised on each pass that reaches here; this method keeps no earlier announcement to
            // compare with.
            OnBlacklightDeviceStatusChanged(new BlacklightDeviceStatusEventArgs(deviceStatus));
        }

        /// <summary>
        ///     Gets the sample rate status of the device on the given rank and port.
        /// </summary>
        internal SampleRateStatus GetSampleRateStatus(RedundancyRank rank, int portNumber)
        {
            // Null when the tracker has no entry for the rank and port.
            return hcStatusTracker.ConnectNode(rank, portNumber)?.SampleRateStatus;
        }

        /// <summary>
        ///     Sets the current settings in the given device status object.
        /// </summary>
        private bool UpdateFromHcDeviceStatus(BlacklightDeviceStatus deviceStatus)
        {
            PriroraAssert.Assert(deviceStatus != null, "deviceStatus is null.");
            RedundancyRank rank = deviceStatus.DspCoreRedundancyRank;
            int portNumber = AssignerRegularityHelper.ToRegular(AssignerRegularity.UltraShort, deviceStatus.BlacklightPortIndex);
            RegistryHelper hcStatus = hcStatusTracker.ConnectNode(rank, portNumber);
            if (hcStatus == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Could not get a HcDeviceStatus for Blacklight port {0}", portNumber);
                return false;
            }
            lock (statusLock)
            {
                // The three fields are written together under statusLock.
                deviceStatus.DanteSampleRateStatus = (SampleRateStatus)hcStatus.SampleRateStatus;
                deviceStatus.HcType = hcStatus.HcDeviceType;
                deviceStatus.MacAddress = hcStatus.MacAddress;
            }
            return true;
        }

        private void OnHcDeviceStatusChanged(object sender, PortStatusChangedEventArgs e)
        {
            BlacklightDeviceStatus deviceStatus;
            lock (statusLock)
            {
                // Ports the DSP has never reported have no record, so their tracker changes are
                // ignored.
                if (!deviceStatuses.TryGetValue(e.RankAndPort, out deviceStatus))
                {
                    return;
                }
            }
            if (deviceStatus != null)
            {
                DetermineAndAnnounceBlacklightStatus(deviceStatus);
            }
        }

        /// <summary>
        ///     Invokes the <see cref="BlacklightDeviceStatusChanged" /> event
        /// </summary>
        private void OnBlacklightDeviceStatusChanged(BlacklightDeviceStatusEventArgs e)
        {
            this.BlacklightDeviceStatusChanged?.Invoke(this, e);
        }
    }
}
