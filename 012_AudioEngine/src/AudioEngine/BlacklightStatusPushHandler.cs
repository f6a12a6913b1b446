using System;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine {
    /// <summary>
    /// Serializes Hc status push handling using Hc status settings and returned HC specific info.
    /// </summary>
    internal abstract class BlacklightStatusPushHandler : IAnnouncesBlacklightHardwareStatusChanges {
        #region Ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="BlacklightStatusPushHandler"/> class.
        /// </summary>
        /// <param name="newDspConnections">Dsp Connections Manager.</param>
        /// <param name="newHcDeviceTypesAllowed">HC device types allowed for each Blacklight rank/port, DeviceSetting responses which are not in this set will be treated as unsupported.</param>
        internal BlacklightStatusPushHandler(DspConnections newDspConnections, HashSet<HcDeviceType> newHcDeviceTypesAllowed) {
            // Each handler owns its own status map and its own HcDeviceStatusSet, so two handler
            // subclasses never share rank/port state.
            mDspConnections = newDspConnections;
            mDeviceStatusMap   = new Dictionary<RankPortTuple, BlacklightDeviceStatus>();

            // The set is built with this handler's allowed types, so a card type outside that set
            // is stored as None and is never announced as supported.
            mHcDeviceStatusSet = new HcDeviceStatusSet(DspConnections, newHcDeviceTypesAllowed);
            // Subscribing here means a query status push that changes a rank/port re-announces any
            // device status already stored for that rank/port.
            mHcDeviceStatusSet.HcDeviceStatusChanged += HandleHcDeviceStatusChanged;
        }
        #endregion

        #region Fields
        private static readonly SeverityTraceSource mHcStatusPushHandlerTs = new SeverityTraceSource("AudioEngine.IO.BlacklightStatusPushHandler");

        /// <summary>
        /// Number of Blacklight ports.
        /// </summary>
        public static readonly int NUM_BLACKLIGHT_PORTS = AssignerRegularityHelper.NumRegulars(AssignerRegularity.BlacklightPortIndexes);

        private readonly DspConnections mDspConnections;

        /// <summary>
        /// Holds the last device status pushed for each rank/port; a later push for the same
        /// rank/port replaces the earlier entry.
        /// </summary>
        private readonly Dictionary<RankPortTuple, BlacklightDeviceStatus> mDeviceStatusMap;

        private readonly HcDeviceStatusSet mHcDeviceStatusSet;

        /// <summary>
        /// Guards the map and the writes to stored status objects, because the device setting push
        /// and the query status push can arrive on different callbacks.
        /// </summary>
        private readonly object mDeviceStatusLock = new object();
        #endregion

        #region Properties
        /// <summary>
        /// Gets the DspConnections manager.
        /// </summary>
        protected DspConnections DspConnections {
            get { return mDspConnections; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Handles a device status push message.
        /// </summary>
        /// <param name="settings">Device status message.</param>
        internal abstract void HandlePushMessage(PluginSettings settings);

        /// <summary>
        /// Clears the Hc Device Status 
        /// </summary>
        /// <param name="newBlacklightHardwareStatus">Blacklight status of the device.</param>
        protected void ClearView(BlacklightDeviceStatus newBlacklightHardwareStatus) {
            PriroraAssert.Assert(newBlacklightHardwareStatus != null, "deviceStatus is null");

            // Converts the raw port index to the regular port number, which is the key form
            // HcDeviceStatusSet also uses for its map.
            int lBlacklightPortId                   = AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightPortIndexes, newBlacklightHardwareStatus.BlacklightPortIndex);

            RedundancyRank lRedundancyRankThatReceivedLockValue = newBlacklightHardwareStatus.DspCoreRedundancyRank;
            RankPortTuple RedundancyRankPortId                  = new RankPortTuple(lRedundancyRankThatReceivedLockValue, lBlacklightPortId);

            // The status is stored before it is announced, so a query status change arriving later
            // can find this entry and announce it again.
            lock (mDeviceStatusLock) {
                mDeviceStatusMap[RedundancyRankPortId] = newBlacklightHardwareStatus;
            }

            // The announcement runs outside the lock, so listeners never run while the map is
            // held.
            DetermineAndAnnounceBlacklightStatus(BlacklightDeviceStatusEventSource.Native, newBlacklightHardwareStatus);
        }

        /// <summary>
        /// Determines and announces blacklight status.
        /// </summary>
        /// <param name="newEventSource">Source of Blacklight program setting push update.</param>
        /// <param name="newBackingImage">The blacklight device status whose values are to be updated and event published.</param>
        private void DetermineAndAnnounceBlacklightStatus(BlacklightDeviceStatusEventSource newEventSource, BlacklightDeviceStatus newBackingImage) {
            PriroraAssert.Assert(Enum.IsDefined(typeof(BlacklightDeviceStatusEventSource), newEventSource), String.Format("eventSource {0} is not defined.", newEventSource));
            PriroraAssert.Assert(newEventSource != BlacklightDeviceStatusEventSource.Unknown, "eventSource is Unknown.");
            PriroraAssert.Assert(newBackingImage != null, "deviceStatus is null.");

            // Merges in the card type, sample rate and MAC address for the rank/port first; if the
            // set has no entry for that rank/port, nothing is announced.
            if (!GetHcDeviceStatus(newBackingImage)) {
                return; //don't announce unless we have a complete set of device status
            }

            mHcStatusPushHandlerTs.TraceInformation("DetermineAndAnnounceBlacklightStatus({0})", newBackingImage);
            // Reads the type only after GetHcDeviceStatus has copied the HC type into this object.
            var lHcDeviceType = newBackingImage.DeviceType;
            if (lHcDeviceType == null) {
                mHcStatusPushHandlerTs.TraceEvent(TraceEventType.Error, 0, "DetermineAndAnnounceBlacklightStatus({0}) failed to determine BL device type.", newBackingImage);
                return;
            }

            mHcStatusPushHandlerTs.TraceEvent(TraceEventType.Information, 0, String.Format("Sending Detected HC Device Type: {0} to listeners.", lHcDeviceType));
            AnnounceStatus(new BlacklightDeviceStatusEventArgs(newEventSource, newBackingImage));
        }

        /// <summary>
        /// Gets the sample rate status of the HC device at the specified rank/port.
        /// </summary>
        /// <param name="redundancyRank">The redundancy rank of the HC device.</param>
        /// <param name="blacklightPortNumber">The port number of the HC device.</param>
        /// <returns>The sample rate status, or null if it's an unknown Blacklight port.</returns>
        internal SampleRateStatus GetSampleRateStatus(RedundancyRank redundancyRank, int blacklightPortNumber) {
            // Returns null when the rank/port is not in the set, for example a backup rank on a
            // system without redundant DSP.
            return mHcDeviceStatusSet.GetHcDeviceStatus(redundancyRank, blacklightPortNumber)?.SampleRateStatus;
        }

        /// <summary>
        /// Applies the actual HC rank/port status to the specified device status.
        /// </summary>
        /// <param name="newDeviceStatus">The device status.</param>
        /// <returns><c>true</c> if this retrieved the HC status; otherwise <c>false</c>.</returns>
        private bool GetHcDeviceStatus(BlacklightDeviceStatus newDeviceStatus) {
            PriroraAssert.Assert(newDeviceStatus != null, "deviceStatus is null.");

            int lBlacklightPortId = AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightPortIndexes, newDeviceStatus.BlacklightPortIndex);

            RedundancyRank lRedundancyRank = newDeviceStatus.DspCoreRedundancyRank;

            // The set has an entry for every rank/port created at construction, so null here means
            // the rank or port was never populated.
            HcDeviceStatus lHcDeviceStatus = mHcDeviceStatusSet.GetHcDeviceStatus(lRedundancyRank, lBlacklightPortId);
            if (lHcDeviceStatus == null) {
                mHcStatusPushHandlerTs.TraceEvent(TraceEventType.Error, 0, "Could not get a HcDeviceStatus for Blacklight port {0}", lBlacklightPortId);
                return false;
            }


            // These writes change the stored status object itself, which is the same instance the
            // status map holds.
            lock (mDeviceStatusLock) {
                newDeviceStatus.DanteSampleRateStatus = lHcDeviceStatus.SampleRateStatus;
                newDeviceStatus.HcType = lHcDeviceStatus.HcDeviceType;
                newDeviceStatus.MacAddress = lHcDeviceStatus.MacAddress;
            }


            return true;
        }

        /// <summary>
        /// Called when HC status changes for a rank/port.  If a device status for the rank/port has been received, we then announce Hc Status
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="HcDeviceStatusChangedEventArgs"/> instance containing the event data.</param>
        private void HandleHcDeviceStatusChanged(Object sender, HcDeviceStatusChangedEventArgs e) {
            BlacklightDeviceStatus lDeviceStatus;
            // Only the lookup is locked; the announcement below runs without the lock.
            lock (mDeviceStatusLock) {
                if (!mDeviceStatusMap.TryGetValue(e.RankAndPort, out lDeviceStatus)) {
                    // No device status has been pushed for this rank/port yet, so there is nothing
                    // to merge the HC change into.
                    return;
                }
            }

            if (lDeviceStatus != null) {
                DetermineAndAnnounceBlacklightStatus(BlacklightDeviceStatusEventSource.Model, lDeviceStatus);
            }
        }
        #endregion

        #region RankPortTuple
        /// <summary>
        /// Immutable data type for a combination of rank and port
        /// </summary>
        internal struct RankPortTuple {
            private readonly RedundancyRank redundancyRank;
            private readonly int blacklightPortNumber;

            /// <summary>
            /// Construct a rank/port tuple
            /// </summary>
            /// <param name="redundancyRank">The redundancy rank number.</param>
            /// <param name="blacklightPortNumber">The port number.</param>
            public RankPortTuple(RedundancyRank redundancyRank, int blacklightPortNumber) {
                this.redundancyRank = redundancyRank;
                this.blacklightPortNumber = blacklightPortNumber;
            }

            /// <summary>
            /// The rank number
            /// </summary>
            public RedundancyRank RedundancyRank {
                get {
                    return redundancyRank;
                }
            }

            /// <summary>
            /// The port number
            /// </summary>
            public int BlacklightPortNumber {
                get {
                    return blacklightPortNumber;
                }
            }
        }
        #endregion

        #region HcDeviceStatusChangedEventArgs

        /// <summary>
        /// Blacklight HC update event arguments.
        /// </summary>
        internal class HcDeviceStatusChangedEventArgs : EventArgs {
            /// <summary>
            /// Identifies which rank/port changed; listeners read the current values back from the
            /// set instead of from these arguments.
            /// </summary>
            private readonly RankPortTuple rankAndPort;

            /// <summary>
            /// Initializes a new instance of the <see cref="HcDeviceStatusChangedEventArgs"/> class.
            /// </summary>
            /// <param name="rankAndPort">The rank/port for the update.</param>
            public HcDeviceStatusChangedEventArgs(RankPortTuple rankAndPort) {
                this.rankAndPort = rankAndPort;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="HcDeviceStatusChangedEventArgs"/> class.
            /// </summary>
            /// <param name="redundancyRank">The redundancy rank corresponding to this update.</param>
            /// <param name="blacklightPortNumber">The Blacklight port number corresponding to this update.</param>
            public HcDeviceStatusChangedEventArgs(RedundancyRank redundancyRank, int blacklightPortNumber) {
                this.rankAndPort = new RankPortTuple(redundancyRank, blacklightPortNumber);
            }

            /// <summary>
            /// Gets the rank and port corresponding to this update.
            /// </summary>
            /// <value>
            /// The rank and port corresponding to this update.
            /// </value>
            public RankPortTuple RankAndPort {
                get {
                    return rankAndPort;
                }
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Occurs when BlacklightDeviceStatus Changes.
        /// Note Announce event may fire even if device status has not changed.
        /// </summary>
        public event EventHandler<BlacklightDeviceStatusEventArgs> BlacklightDeviceStatusChanged;

        /// <summary>
        /// Raises the <see cref="BlacklightDeviceStatusChanged" /> event.
        /// </summary>
        /// <param name="e">The <see cref="BlacklightDeviceStatusEventArgs"/> instance containing the event data.</param>
        private void AnnounceStatus(BlacklightDeviceStatusEventArgs e) {
            // The delegate is copied first so an unsubscribe between the null check and the call
            // cannot cause a null reference.
            var handler = BlacklightDeviceStatusChanged;
            if (handler != null)
                handler(this, e);
        }
        #endregion
    }
}
