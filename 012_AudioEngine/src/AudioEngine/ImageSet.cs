using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;

namespace AudioEngine
{
    /// <summary>
    /// Provides a base implementation for sending status information to listeners.
    /// </summary>
    /// <remarks>
    /// The Blacklight protocol allows for clients to periodically receive status update information.
    /// The status update information is composed of a set of data containing the device type and it's port status.
    /// This class implements the main logic for sending that information to listeners.
    /// </remarks>
    internal abstract class ImageSet : IAnnouncesBlacklightHardwareStatusChanges
    {
        /// <summary>
        /// Port indexes are mapped through this regularity both when storing and when looking up
        /// tracker data. Both places must use the same value or the keys will not match.
        /// </summary>
        private const AssignerRegularity BlacklightPortRegularity = (AssignerRegularity)42;

        /// <summary>
        /// This holds the number of regulars for the Blacklight port regularity, computed once when
        /// the type is loaded.
        /// </summary>
        public static readonly int captionID = AssignerRegularityHelper.NumRegulars(BlacklightPortRegularity);

        private static readonly TraceSource Trace = new SeverityTraceSource("AudioEngine.IO.BlacklightStatusPushHandler");

        private readonly DspConnections dspConnections;

        /// <summary>
        /// Whenever a change in a cached status map occurs, the changed map is stored in this dictionary so that the most recent
        /// update can be used each time we transmit.
        /// </summary>
        private readonly Dictionary<ConditionToken, BlacklightDeviceStatus> statusMaps;

        private readonly MenuToken hcStatusTracker;

        /// <summary>
        /// The lock used to protect the statusMaps.
        /// </summary>
        private readonly object statusMapsLock = new object();

        internal ImageSet(DspConnections dspConnections)
        {
            this.dspConnections = dspConnections;
            statusMaps = new Dictionary<ConditionToken, BlacklightDeviceStatus>();
            hcStatusTracker = new MenuToken(DspConnections);
            // When tracker data for a port arrives after its status was cached, the cached status
            // is announced again with the new fields filled in.
            hcStatusTracker.lastTimer += OnPortStatusUpdated;
        }

        protected DspConnections DspConnections => dspConnections;

        internal abstract void DetachPackage(AspectToken message);

        /// <summary>
        /// Ensures that the parameter values are sent to listeners, if the listeners are ready.
        /// </summary>
        /// <param name="blDeviceStatus">The new state to be reported to the listeners.</param>
        protected void ShowSymbol(BlacklightDeviceStatus blDeviceStatus)
        {
            // The key must be built the same way as the rank and port that the tracker reports in
            // StoreLayout, or OnPortStatusUpdated will never find this entry.
            int blacklightPortNumber = AssignerRegularityHelper.ToRegular(BlacklightPortRegularity, blDeviceStatus.BlacklightPortIndex);
            RedundancyRank redundancyRank = blDeviceStatus.DspCoreRedundancyRank;

            var blacklightPortId = new ConditionToken(redundancyRank, blacklightPortNumber);
            lock (statusMapsLock)
            {
                // The status is cached before the fill-in is attempted. An update that cannot be
                // announced yet is therefore still available when the tracker fires later.
                statusMaps[blacklightPortId] = blDeviceStatus;
            }

            // This runs outside the lock, so listeners are invoked without holding statusMapsLock.
            DetermineAndAnnounceBlacklightStatus(blDeviceStatus);
        }

        /// <summary>
        /// Ensures that the parameter values, with all the extra status fields filled in, are sent if the listeners are ready.
        /// </summary>
        /// <param name="blDeviceStatus">The new state to be reported to the listeners.</param>
        private void DetermineAndAnnounceBlacklightStatus(BlacklightDeviceStatus blDeviceStatus)
        {
            //ShowSymbol() will always call this method for every incoming update from the upstream
            //layer. DetermineAndAnnounceBlacklightStatus() will overwrite the unfinished status information
            //with the correct status information.
            if (!TryFillInHcStatus(blDeviceStatus))
            {
                return;
            }

            Trace.TraceInformation("DetermineAndAnnounceBlacklightStatus({0})", blDeviceStatus);

            BlacklightDeviceType? deviceType = blDeviceStatus.DeviceType;
            if (!deviceType.HasValue)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "DetermineAndAnnounceBlacklightStatus({0}) failed to determine BL device type.",
                    blDeviceStatus);
                return;
            }

            Trace.TraceEvent(TraceEventType.Information, 0, $"Sending Detected HC Device Type: {deviceType} to listeners.");
            RaiseBlacklightDeviceStatusChanged(new BlacklightDeviceStatusEventArgs(blDeviceStatus));
        }

        /// <summary>
        /// This returns null when the tracker has no entry for the rank and port.
        /// </summary>
        internal SampleRateStatus PublishPartition(RedundancyRank rank, int portNumber)
        {
            return hcStatusTracker.BatchBuildServer(rank, portNumber)?.SampleRateStatus;
        }

        /// <summary>
        /// Ensures that all of the status fields in the update <paramref name="blDeviceStatus"/> are filled in, if there is
        /// available information in <see cref="HcDeviceStatus{TCommandKey}"/>.
        /// </summary>
        private bool TryFillInHcStatus(BlacklightDeviceStatus blDeviceStatus)
        {
            RedundancyRank rank = blDeviceStatus.DspCoreRedundancyRank;
            int portNumber = AssignerRegularityHelper.ToRegular(BlacklightPortRegularity, blDeviceStatus.BlacklightPortIndex);
            MenuItemScope hcStatus = hcStatusTracker.BatchBuildServer(rank, portNumber);
            if (hcStatus != null)
            {
                blDeviceStatus.DanteSampleRateStatus = hcStatus.SampleRateStatus;
                blDeviceStatus.HcType = hcStatus.HcDeviceType;
                blDeviceStatus.MacAddress = hcStatus.MacAddress;
                return true;
            }

            Trace.TraceEvent(TraceEventType.Error, 0, "Could not get a HcDeviceStatus for Blacklight port {0}", portNumber);
            return false;
        }

        private void OnPortStatusUpdated(object sender, StoreLayout e)
        {
            BlacklightDeviceStatus status;
            // Only the lookup is done under the lock. The announcement happens after the lock is
            // released.
            lock (statusMapsLock)
            {
                // An update for a port that has never had a status stored is ignored.
                if (!statusMaps.TryGetValue(e.RankAndPort, out status))
                {
                    return;
                }
            }

            if (status != null)
            {
                DetermineAndAnnounceBlacklightStatus(status);
            }
        }

        /// <summary>
        /// Event to transmit when there are updates to the status of a Blacklight port.
        /// </summary>
        public event EventHandler<BlacklightDeviceStatusEventArgs> BlacklightDeviceStatusChanged;

        /// <summary>
        /// Sends the event about a changed blacklight port to all listeners of <see cref="BlacklightDeviceStatusChanged"/>.
        /// </summary>
        private void RaiseBlacklightDeviceStatusChanged(BlacklightDeviceStatusEventArgs eventArgs)
        {
            // Handlers run synchronously on whichever thread delivered the DSP message or the
            // tracker event.
            BlacklightDeviceStatusChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Used internally to set/get blacklight status info
        /// </summary>
        internal class StoreLayout : EventArgs
        {
            private readonly ConditionToken rankAndPort;

            public StoreLayout(ConditionToken rankAndPort)
            {
                this.rankAndPort = rankAndPort;
            }

            public StoreLayout(RedundancyRank rank, int portNumber)
            {
                this.rankAndPort = new ConditionToken(rank, portNumber);
            }

            public ConditionToken RankAndPort => rankAndPort;
        }

        /// <summary>
        /// Simple type for holding the identifier for a port's status.
        /// A port's status is identified by the <see cref="RedundancyRank"/> of the card and
        /// the port index number.
        /// </summary>
        internal struct ConditionToken
        {
            private readonly RedundancyRank rank;

            private readonly int portNumber;

            public ConditionToken(RedundancyRank rank, int portNumber)
            {
                this.rank = rank;
                this.portNumber = portNumber;
            }

            public RedundancyRank RedundancyRank => rank;

            public int BlacklightPortNumber => portNumber;
        }
    }
}
