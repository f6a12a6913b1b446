using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine {
    /// <summary>
    /// Stores mapping between RankAndPort to HcDeviceStatus. 
    /// The consumer of this class should listen to HcDeviceStatusChanged event of this class. 
    /// The consumer can query for current HC status using GetHcDeviceStatus method.
    /// </summary>
    internal class HcDeviceStatusSet {

        #region LifeCycle Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="HcDeviceStatusSet"/> class.
        /// </summary>
        /// <param name="dsp">Dsp command manager.</param>
        /// <param name="hcDeviceTypesAllowed">HC device types allowed, DeviceSetting responses which are not in this set will be treated as unsupported.</param>
        public HcDeviceStatusSet(DspConnections dsp, HashSet<HcDeviceType> hcDeviceTypesAllowed) {
            // The port list and the expected count come from the same regularity, so a valid query
            // status message has exactly one record per listed port.
            BlacklightPortNumbers = AssignerRegularityHelper.AllRegulars(AssignerRegularity.BlacklightPortIndexes).ToArray();
            NumberOfBlacklightPortsExpected = AssignerRegularityHelper.NumRegulars(AssignerRegularity.BlacklightPortIndexes);
            mRankAndPortToStatusMap = new Dictionary<BlacklightStatusPushHandler.RankPortTuple, HcDeviceStatus>();

            mHcDeviceTypesAllowed = hcDeviceTypesAllowed;
            // Must run before registering for pushes, so that every push finds its rank/port entry
            // already in the map.
            PopulateMapPerDscCoreState();

            //register for query status changes
            dsp.SaveEditor((ushort)MessageIds.QueryStatus,
                                   HandleQueryStatusSettingsPushMessage);

        }
        #endregion

        #region Fields
        
        /// <summary>
        /// Gets the Blacklight port numbers.
        /// </summary>
        private int[] BlacklightPortNumbers { get; }
        
        /// <summary>
        /// The number of HC port numbers expected.
        /// </summary>
        private int NumberOfBlacklightPortsExpected { get; }
        
        private static readonly SeverityTraceSource mHcDeviceStatusPushHandlerTs = new SeverityTraceSource("HcDeviceStatusPushHandler", SourceLevels.Verbose);
        
        private readonly Dictionary<BlacklightStatusPushHandler.RankPortTuple, HcDeviceStatus> mRankAndPortToStatusMap;
         
        //list of HC device types that the engine will allow, if any device type responds with one that's not in this set, 
        //the rank/port will be treated as unsupported.
        private readonly HashSet<HcDeviceType> mHcDeviceTypesAllowed;

        #endregion

        #region Methods
        /// <summary>
        /// Query for a HC device.
        /// </summary>
        /// <param name="newRedundancyRank">The redundancy rank of the HC device.</param>
        /// <param name="newBlacklightPortNumber">The port number of the HC device.</param>
        /// <returns>
        /// An HcDeviceStatus object which represents the HC device, or null if it's an unknown Blacklight port.
        /// </returns>
        public HcDeviceStatus GetHcDeviceStatus(RedundancyRank newRedundancyRank, int newBlacklightPortNumber) {
            BlacklightStatusPushHandler.RankPortTuple RedundancyRankAndPort = new BlacklightStatusPushHandler.RankPortTuple(newRedundancyRank, newBlacklightPortNumber);
            return (mRankAndPortToStatusMap.TryGetValue(RedundancyRankAndPort, out HcDeviceStatus status))
                ? status //a value for the rank/port will always exist after construction
                : null;  //the rank/port was unrecognized
        }

        /// <summary>
        /// Populates the map per DSC core's control state.
        /// </summary>
        private void PopulateMapPerDscCoreState() {
            // Populating only runs once, on an empty map; a second run would replace status
            // objects that callers may still hold.
            PriroraAssert.Assert(mRankAndPortToStatusMap.Count == 0);

            //in non-redundant systems, there's only redundancy rank 0
            foreach (RedundancyRank redundancyRank in (Options.Options.SupportsRedundantDsp) ? 
                new[] { RedundancyRank.DSC, RedundancyRank.DSCBackup } : 
                new[] { RedundancyRank.DSC }) {
                foreach (int portNumberForUi in BlacklightPortNumbers) 
                {
                    BlacklightStatusPushHandler.RankPortTuple RedundancyRankAndPortNumber = new BlacklightStatusPushHandler.RankPortTuple(redundancyRank, portNumberForUi);
                    
                    //it simplifies bookkeeping if we have an HC entry for every possible redundancy rank/port
                    mRankAndPortToStatusMap[RedundancyRankAndPortNumber] = new HcDeviceStatus(HcDeviceType.None, new HcSampleRateStatus());
                }
            }
        }

        /// <summary>
        /// Translate raw HC device type number to HcDeviceType.
        /// </summary>
        /// <param name="rawHcDeviceType">Raw type of the Hc device.</param>
        /// <returns>HcDeviceType.</returns>
        private HcDeviceType TranslateToHcDeviceType(uint rawHcDeviceType) {
            // Raw codes that are not listed, including combinations of the listed bits, map to
            // None just like 0.
            switch (rawHcDeviceType) {
                case 0x0:
                    return HcDeviceType.None; 
                case 0x01:
                    return HcDeviceType.UsbcA;
                case 0x02:
                    return HcDeviceType.UsbcB;
                case 0x04:
                    return HcDeviceType.Tacky;
                case 0x08:
                    return HcDeviceType.Tape;
                case 0x0f:
                    return HcDeviceType.RedEye;
                default:
                    return HcDeviceType.None; 
            }
        }

        /// <summary>
        /// Translate raw HC sample rate to SampleRate.
        /// </summary>
        /// <param name="newSampleRateStatus">The new status of the sample rate.</param>
        /// <param name="newBlacklightPortNumber">Test port number to report in logging.</param>
        /// <returns>A SampleRate</returns>
        private static SampleRate TranslateToSampleRate(int newSampleRateStatus, int newBlacklightPortNumber) {
            // The raw value is cast to PluginHelper and looked up in the table; an unmapped value
            // is logged and becomes SampleRate.None.
            if (!HcSampleRateCodeExtensions.TryGetSampleRate((PluginHelper)newSampleRateStatus, out SampleRate sampleRate)) {
                mHcDeviceStatusPushHandlerTs.TraceEvent(TraceEventType.Error, 0, "Received unsupported raw HC device sample rate {0}.", newSampleRateStatus);
                return SampleRate.None;
            }
            mHcDeviceStatusPushHandlerTs.TraceEvent(TraceEventType.Information, 0, "Received sample rate {0} for HC device on port {1}.",
                sampleRate, newBlacklightPortNumber);
            return sampleRate;
        }


        /// <summary>
        /// Fire change event.
        /// </summary>
        /// <param name="newRedundancyRank">The redundancy rank.</param>
        /// <param name="newPortNumber">The port number.</param>
        private void AnnounceHcDeviceStatusChanged(RedundancyRank newRedundancyRank, int newPortNumber) {
            var handler = HcDeviceStatusChanged;
            if (handler != null)
                handler(this, new BlacklightStatusPushHandler.HcDeviceStatusChangedEventArgs(newRedundancyRank, newPortNumber));
        }

        /// <summary>
        /// Handle Hc status update.
        /// </summary>
        /// <param name="settings">The raw Dsp message.</param>
        private void HandleQueryStatusSettingsPushMessage(PluginSettings settings) {
            RedundancyRank messageSourceRedundancyRank = settings.NavigateForm.DspRedundancyRank;

            // The first word is the port count; on a mismatch the whole message is dropped so that
            // records are never assigned to the wrong port.
            if (settings.SaveEditor() != NumberOfBlacklightPortsExpected) {
                mHcDeviceStatusPushHandlerTs.TraceEvent(TraceEventType.Error, 0, "Mismatch between number of Blacklight ports reported by the OCP and the number of ports expected.");
                return;
            }

            // Records are read in the order of BlacklightPortNumbers, and each one holds a type, a
            // sample rate code and a MAC address in that order.
            foreach (int lBlacklightPort in BlacklightPortNumbers) {
                uint rawHcDeviceType = settings.SaveEditor();
                var lHcDeviceType = TranslateToHcDeviceType(rawHcDeviceType);
                // A type that is not allowed is stored as None, so the port looks empty to
                // listeners instead of showing the unsupported card.
                if ((lHcDeviceType != HcDeviceType.None) && (!mHcDeviceTypesAllowed.Contains(lHcDeviceType))) {
                    mHcDeviceStatusPushHandlerTs.TraceEvent(TraceEventType.Warning, 0, String.Format("Detected connection of unsupported HcDeviceType {0}, preventing connection.", lHcDeviceType));
                    lHcDeviceType = HcDeviceType.None;
                }
                // The sample rate code and the MAC address are always read, even for an
                // unsupported card, so the next port's record still starts at the right place.
                uint lSampleRateChangeEvent = settings.SaveEditor();
                var lMacAddress = settings.BuildAssistant();

                mHcDeviceStatusPushHandlerTs.TraceEvent(TraceEventType.Information, 0, String.Format("Received MAC Address: {0} for port {1}", lMacAddress.FindStore(), lBlacklightPort));
                mHcDeviceStatusPushHandlerTs.TraceEvent(TraceEventType.Verbose, 0, String.Format("Received HC device type message code {0} from {1} which translates to HcDeviceType {2} for card {3}",
                                                                                                 rawHcDeviceType, messageSourceRedundancyRank, lHcDeviceType, lBlacklightPort));

                BlacklightStatusPushHandler.RankPortTuple lRedundancyRankPortTuple = new BlacklightStatusPushHandler.RankPortTuple(messageSourceRedundancyRank, lBlacklightPort);
                if (mRankAndPortToStatusMap.TryGetValue(lRedundancyRankPortTuple, out HcDeviceStatus originalHcDeviceStatus)) {
                    var updatedHcDeviceStatus = originalHcDeviceStatus.Update(lHcDeviceType, 
                        TranslateToSampleRate((int)lSampleRateChangeEvent, lBlacklightPort), lMacAddress);
                    // Listeners are only told when Update reports an actual change, so repeated
                    // identical pushes stay silent.
                    if (updatedHcDeviceStatus) {
                        AnnounceHcDeviceStatusChanged(messageSourceRedundancyRank, lBlacklightPort);
                    }
                } else {
                    mHcDeviceStatusPushHandlerTs.TraceEvent(TraceEventType.Error, 0, String.Format("Received HC device status message code {0} from unsupported rank/port ({1}, port {2})",
                                                                                       rawHcDeviceType, messageSourceRedundancyRank, lBlacklightPort));
                }
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Occurs when the HC device status of a rank/port changes.
        /// </summary>
        public event EventHandler<BlacklightStatusPushHandler.HcDeviceStatusChangedEventArgs> HcDeviceStatusChanged;

        #endregion
    }
}
