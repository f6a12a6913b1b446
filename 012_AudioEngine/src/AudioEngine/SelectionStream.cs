/*
 * Base for handlers that turn DSP messages into Blacklight device statuses. A derived class parses
 * a message and passes each status to CopyConnection. CopyConnection stores the status by rank and
 * regular port, merges in the HC type, sample-rate status and MAC address held by an owned
 * MethodInvoker, and raises BlacklightDeviceStatusChanged. When the MethodInvoker reports an HC
 * change for a port, the stored status for that port is merged and announced again. A lock guards
 * only the status dictionary; merging and announcing run outside it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.AudioEngineLib;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioEngine
{
    internal abstract class SelectionStream : IAnnouncesBlacklightHardwareStatusChanges
    {
        #region Constructors

        internal SelectionStream(DspConnections connections)
        {
            dspConnections = connections;
            deviceStatuses = new Dictionary<TeltanexConverter, BlacklightDeviceStatus>();
            // Each instance creates its own MethodInvoker, so each derived handler also registers
            // its own HC status handler with the same connections.
            hcDeviceStatuses = new MethodInvoker(DspConnections);
            hcDeviceStatuses.cancelDisposed += OnHcDeviceStatusChanged;
        }

        #endregion Constructors

        #region Private Static Data Member

        /// <summary>
        /// Number of regulars for the Blacklight slot regularity; TextFileService reads this many
        /// port records per message.
        /// </summary>
        public static readonly int outputCollection = AssignerRegularityHelper.NumRegulars(AssignerRegularity.supporting_bl_slots);
        // Class name for logging

        private static readonly TraceSource trace =
            new SeverityTraceSource("AudioEngine.IO.BlacklightStatusPushHandler");

        #endregion // Private Static Data Member

        #region Internal/Protected Properties

        protected DspConnections DspConnections
        {
            get
            {
                return dspConnections;
            }
        }

        #endregion // Internal/Protected Properties

        #region Internal/Protected Methods

        protected void CopyConnection(BlacklightDeviceStatus status)
        {
            // Convert assigner port index to regular
            int index = AssignerRegularityHelper.ToRegular(
                AssignerRegularity.supporting_bl_slots,
                status.BlacklightPortIndex);

            RedundancyRank rank = status.DspCoreRedundancyRank;

            TeltanexConverter rankAndPort = new TeltanexConverter(rank, index);
            // The dictionary is keyed by rank and regular index, the same key MethodInvoker uses,
            // so OnHcDeviceStatusChanged can find this status later. A later status for the same
            // key replaces the earlier one.
            lock (this.statusLock)
            {
                this.deviceStatuses[rankAndPort] = status;
            }

            DetermineAndAnnounceBlacklightStatus(status);
        }

        private void DetermineAndAnnounceBlacklightStatus(BlacklightDeviceStatus status)
        {
            // A status whose rank and port has no HC entry is logged and not announced.
            if (!CopyStoredHcDeviceStatus(status))
            {
                return;
            }

            trace.TraceInformation("DetermineAndAnnounceBlacklightStatus({0})", status);

            // The merged status is announced only when it yields a device type; a null type is
            // logged instead.
            BlacklightDeviceType? deviceType = status.DeviceType;

            if (deviceType == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "DetermineAndAnnounceBlacklightStatus({0}) failed to determine BL device type.", status);

                return;
            }

            trace.TraceEvent(TraceEventType.Information, 0,
                String.Format(@"Sending Detected HC Device Type: {0} to listeners.", deviceType));

            // If this is a 033 card (with two BL ports exposed) we need to split this into two ports to
            // retain compatibility with other cards (e.g. AWU)
            ///////////////////////////////////////////////////////////////////////////////////////////////
            if (status.BlacklightPortIndex == 1
                && status.DeviceType == BlacklightDeviceType.X64
                && ModelSplitsDualPortCard())
            {
                // The dictionary holds the same instance, so the port index is restored after
                // announcing.
                status.BlacklightPortIndex = 0;
                // For the listed models, an X64 device on port 1 is announced as port 0. The
                // finally block restores index 1 even if a listener throws, and the normal
                // announcement below is skipped.
                try
                {
                    RaiseBlacklightDeviceStatusChanged(new BlacklightDeviceStatusEventArgs(status));
                }
                finally
                {
                    status.BlacklightPortIndex = 1;
                }

                return;
            }
            ///////////////////////////////////////////////////////////////////////////////////////////////

            RaiseBlacklightDeviceStatusChanged(new BlacklightDeviceStatusEventArgs(status));
        }

        internal SampleRateStatus DisableDirectory(RedundancyRank rank, int port)
        {
            // Returns null when no HC entry exists for the rank and port.
            var hcDeviceStatus = hcDeviceStatuses.AllocateBookmark(rank, port);
            return hcDeviceStatus?.SampleRateStatus;
        }

        private bool CopyStoredHcDeviceStatus(BlacklightDeviceStatus status)
        {
            // Re-copy the stored HC device status
            RedundancyRank rank = status.DspCoreRedundancyRank;
            int port = AssignerRegularityHelper.ToRegular(
                AssignerRegularity.supporting_bl_slots,
                status.BlacklightPortIndex);

            BookmarkTree hcDeviceStatus = hcDeviceStatuses.AllocateBookmark(rank, port);
            if (hcDeviceStatus == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Could not get a HcDeviceStatus for Blacklight port {0}", port);

                return false;
            }

            // These assignments overwrite fields on the caller's status object. Both callers pass
            // the instance held in the dictionary, so the stored status carries the latest merged
            // values.
            status.DanteSampleRateStatus = hcDeviceStatus.SampleRateStatus;
            status.HcType = hcDeviceStatus.HcDeviceType;
            status.MacAddress = hcDeviceStatus.MacAddress;

            return true;
        }

        private void OnHcDeviceStatusChanged(object sender, ViewSerializer e)
        {
            BlacklightDeviceStatus status;
            // Only the lookup runs under the lock; the stored status is merged and announced after
            // the lock is released. Ports with no status yet are ignored, so an HC change that
            // arrives before the first version message raises nothing.
            lock (statusLock)
            {
                if (!deviceStatuses.TryGetValue(e.RankAndPort, out status))
                {
                    return;
                }
            }

            if (status != null)
            {
                DetermineAndAnnounceBlacklightStatus(status);
            }
        }

        #endregion // Internal/Protected Methods

        #region IAnnouncesBlacklightHardwareStatusChanges Members

        public event EventHandler<BlacklightDeviceStatusEventArgs> BlacklightDeviceStatusChanged;

        #endregion // IAnnouncesBlacklightHardwareStatusChanges Members

        internal abstract void OrderToolbar(BookmarkSet message);

        private readonly object statusLock = new object();

        private void RaiseBlacklightDeviceStatusChanged(BlacklightDeviceStatusEventArgs e)
        {
            BlacklightDeviceStatusChanged?.Invoke(this, e);
        }

        // ======================= //
        // === Private Structs === //
        // ======================= //
        internal struct TeltanexConverter
        {
            /// <summary>
            /// Used as a dictionary key. As a struct without its own Equals, two instances are
            /// equal when their rank and port are equal.
            /// </summary>
            private readonly RedundancyRank rank;
            private readonly int port;

            public TeltanexConverter(RedundancyRank rank, int port)
            {
                this.rank = rank;
                this.port = port;
            }

            public RedundancyRank RedundancyRank
            {
                get { return rank; }
            }

            public int BlacklightPortNumber
            {
                get { return port; }
            }
        }

        /// <summary>
        /// Event data naming the rank and port whose HC status changed.
        /// </summary>
        internal class ViewSerializer : EventArgs
        {
            private readonly TeltanexConverter rankAndPort;

            public ViewSerializer(TeltanexConverter rankAndPort)
            {
                this.rankAndPort = rankAndPort;
            }

            public ViewSerializer(RedundancyRank rank, int port)
            {
                this.rankAndPort = new TeltanexConverter(rank, port);
            }

            public TeltanexConverter RankAndPort
            {
                get { return rankAndPort; }
            }
        }

        /// <summary>
        /// True only for the three Model values listed; it decides whether an X64 device on port 1
        /// is announced as port 0.
        /// </summary>
        private static bool ModelSplitsDualPortCard()
        {
            var expansionModule = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            if (expansionModule == Model.AWU_NATIVE || expansionModule == Model.AWU_PLUS_NATIVE || expansionModule == Model.DUO_NATIVE)
            {
                return true;
            }

            return false;
        }

        #region Member fields

        private readonly Dictionary<TeltanexConverter, BlacklightDeviceStatus> deviceStatuses;
        private readonly MethodInvoker hcDeviceStatuses;	// map RedundancyRank and port to HcDeviceStatus
        private readonly DspConnections dspConnections;

        #endregion // Member fields
    }
}
