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

namespace AudioEngine
{
    /// <summary>
    /// Abstract base class for bin-specific code responsible for handling Blacklight commands from OrangeCoast
    /// and updating DSP state.  Subclasses will receive connection callbacks and notify registered listeners accordingly.
    /// </summary>
    internal abstract class DomainService : IAnnouncesBlacklightHardwareStatusChanges
    {
        #region public events

        /// <summary>
        /// Notification that a specific Blacklight port's status has changed.
        /// </summary>
        public event EventHandler<BlacklightDeviceStatusEventArgs> BlacklightDeviceStatusChanged;

        #endregion

        #region internal fields
        /// <summary>
        /// The number of BL ports per DLCB
        /// </summary>
        public static readonly int sBlacklightDeviceCountPerDlcb = AssignerRegularityHelper.NumRegulars(AssignerRegularity.kPrimaryRemoteDlcbPort);
        #endregion

        #region constructors
        /// <summary>
        /// Our constructor
        /// </summary>
        /// <param name="dsp">Our parent DSP object</param>
        internal DomainService(DspConnections dsp)
        {
            _dspConnections = dsp;
            // A map of the Lynx ports to the low and high BL HW versions connected to that Lynx port
            _blacklightDeviceStatus = new Dictionary<ReferenceCollection, BlacklightDeviceStatus>();

            // Each subclass instance creates its own VectorSettings. This registers another
            // handler for the device-type message on the same connection.
            _bkDeviceType = new VectorSettings(DspConnections);
            _bkDeviceType.activeOutput += new EventHandler<ConnectionStream>(OnHcDeviceStatusChanged);
        }
        #endregion

        #region internal methods
        internal abstract void GenerateProject(OutlineProvider provider);
        #endregion

        #region protected properties
        protected DspConnections DspConnections { get { return _dspConnections; } }

        /// <summary>
        /// Converts the port index into a port number before storing it, so keys match those built
        /// in VectorSettings. The status is stored under a lock, because change events may arrive
        /// on another thread.
        /// </summary>
        protected void ResolveSymbol(BlacklightDeviceStatus status)
        {
            int bkPort = AssignerRegularityHelper.ToRegular(AssignerRegularity.kPrimaryRemoteDlcbPort, status.BlacklightPortIndex);
            RedundancyRank rank = status.DspCoreRedundancyRank;
            ReferenceCollection rankAndPort = new ReferenceCollection(rank, bkPort);
            lock (_lock)
            {
                _blacklightDeviceStatus[rankAndPort] = status;
            }

            // The announcement happens outside the lock, so listeners never run while it is held.
            DetermineAndAnnounceBlacklightStatus(status);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Provide base services for two use cases: gathering blacklight status upon connection and sending
        /// it after a mac address is received.   Sending is only once per connection, else once per per connection
        /// per blacklight.
        /// </summary>
        private void DetermineAndAnnounceBlacklightStatus(BlacklightDeviceStatus status)
        {
            // Nothing is announced until a device status exists for this rank and port.
            if (!PopulateHcDeviceStatus(status))
            {
                return;
            }

            sTracerStatus.TraceInformation("DetermineAndAnnounceBlacklightStatus({0})", status);

            BlacklightDeviceType? deviceType = status.DeviceType;
            if (!deviceType.HasValue)
            {
                sTracerStatus.TraceEvent(TraceEventType.Error, 0, "DetermineAndAnnounceBlacklightStatus({0}) failed to determine BL device type.", status);
                return;
            }

            sTracerStatus.TraceEvent(TraceEventType.Information, 0, string.Format("Sending Detected HC Device Type: {0} to listeners.", deviceType));

            // If this is part of a Brooklyn II Bridge, then the DSP thinks the device will be at blacklight port index 1 (the second physical BL), but it's really
            // plugged into the main data link port - so adjust the blacklight port index accordingly.
            // Assume that BL-II up Brooklyn II Bridge connections always use TECH BoX (as of 8/2016)
            if (status.BlacklightPortIndex == 1 && status.DeviceType == BlacklightDeviceType.kHyperMACBridge && UsesRedundantAudioCableConnection())
            {
                // Blacklight port 0 corresponds to the main data link - the "lower" port;
                status.BlacklightPortIndex = 0;       // This BL device is connected to the "lower" port.
                try
                {
                    RaiseBlacklightDeviceStatusChanged(new BlacklightDeviceStatusEventArgs(status));
                }
                finally
                {
                    status.BlacklightPortIndex = 1;   // Keep the stored status on its own port for later lookups.
                }
                return;
            }

            RaiseBlacklightDeviceStatusChanged(new BlacklightDeviceStatusEventArgs(status));
        }

        /// <summary>
        /// Returns null when there is no status for that rank and port.
        /// </summary>
        internal SampleRateStatus SearchProject(RedundancyRank rank, int bkPort)
        {
            var status = _bkDeviceType.GenerateToolbar(rank, bkPort);                   // e.g. { "Dante", SampleRateStatus.BLII_DANTE_SAMPLE_RATE_STATUS_CANT_DETERMINE };
            return status == null ? null : status.SampleRateStatus;
        }

        /// <summary>
        /// Fill the argument HC status data structure with status data such as validity status, device type, locked MAC address etc.
        /// </summary>
        /// <param name="status">An HC device status data structure that will be filled with additional data if the method succeeds</param>
        /// <returns>
        /// <see langword="false"/> if the VectorSettings object doesn't contain a valid HC status object for the specified Blacklight port or
        /// redundancy rank.  <see langword="true"/> if it could successfully populate the argument status object.
        /// </returns>
        private bool PopulateHcDeviceStatus(BlacklightDeviceStatus status)
        {
            RedundancyRank rank = status.DspCoreRedundancyRank;
            int bkPort = AssignerRegularityHelper.ToRegular(AssignerRegularity.kPrimaryRemoteDlcbPort, status.BlacklightPortIndex);
            var hcDeviceStatusObj = _bkDeviceType.GenerateToolbar(rank, bkPort);                   // e.g. { "Dante", SampleRateStatus.BLII_DANTE_SAMPLE_RATE_STATUS_CANT_DETERMINE };
            if (hcDeviceStatusObj == null)
            {
                sTracerStatus.TraceEvent(TraceEventType.Error, 0, "Could not get a HcDeviceStatus for Blacklight port {0}", bkPort);
                return false;
            }
            // Copies fields from the shared status into this status, so each announcement carries
            // the latest type, rate and address.
            status.DanteSampleRateStatus = hcDeviceStatusObj.SampleRateStatus;
            status.HcType = hcDeviceStatusObj.HcDeviceType;
            status.MacAddress = hcDeviceStatusObj.MacAddress;
            return true;
        }

        /// <summary>
        /// Re-announces a stored status when its device type changes. If no status has been stored
        /// yet for that port, nothing happens.
        /// </summary>
        private void OnHcDeviceStatusChanged(object sender, ConnectionStream args)
        {
            BlacklightDeviceStatus status;
            lock (_lock)
            {
                if (!_blacklightDeviceStatus.TryGetValue(args.RankAndPort, out status))
                {
                    return;                // Should never happen
                }
            }

            if (status != null)
            {
                DetermineAndAnnounceBlacklightStatus(status);
            }
        }

        private void RaiseBlacklightDeviceStatusChanged(BlacklightDeviceStatusEventArgs args)
        {
            BlacklightDeviceStatusChanged?.Invoke(this, args);
        }

        private static bool UsesRedundantAudioCableConnection()
        {
            // Only these three models count as using the redundant cable connection. Every other
            // model keeps the reported port index.
            Model model = PRIRORA.RalneRen.SettingsViewer.SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            return model == Model.S500m || model == Model.S300 || model == Model.S500;
        }
        #endregion

        #region private data members
        private readonly Dictionary<ReferenceCollection, BlacklightDeviceStatus> _blacklightDeviceStatus;
        private readonly VectorSettings _bkDeviceType;
        private readonly DspConnections _dspConnections;
        private readonly object _lock = new object();
        #endregion

        private static readonly TraceSource sTracerStatus = new SeverityTraceSource("AudioEngine.IO.BlacklightStatusPushHandler");

        /// <summary>
        /// Describes the rank and Blacklight port number of an MHIO card.
        /// </summary>
        internal struct ReferenceCollection
        {
            #region constructors
            public ReferenceCollection(RedundancyRank rank, int bkPort)
            {
                this.rank = rank;
                this.bkPort = bkPort;
            }
            #endregion

            #region public properties
            public RedundancyRank RedundancyRank
            {
                get
                {
                    return rank;
                }
            }

            public int BlacklightPortNumber
            {
                get
                {
                    return bkPort;
                }
            }
            #endregion

            #region private data members
            private readonly RedundancyRank rank;
            private readonly int bkPort;
            #endregion
        }

        /// <summary>
        /// Encapsulates the rank and port number of an MHIO card
        /// </summary>
        internal class ConnectionStream : EventArgs
        {
            #region constructors
            public ConnectionStream(ReferenceCollection rankAndPort)
            {
                this.rankAndPort = rankAndPort;
            }

            public ConnectionStream(RedundancyRank rank, int bkPort)
            {
                this.rankAndPort = new ReferenceCollection(rank, bkPort);
            }
            #endregion

            #region public properties
            public ReferenceCollection RankAndPort
            {
                get
                {
                    return rankAndPort;
                }
            }
            #endregion

            #region private data members
            private readonly ReferenceCollection rankAndPort;
            #endregion
        }
    }
}
