/*
 * Creates, in one constructor, the per-console viewers for system-wide settings and a licence
 * viewer. Viewers for meter colour break points, channel name options, path numbering and offline
 * I/O indication are created only when the matching option is set, so their fields stay null
 * otherwise. Each break-point viewer forwards its ValueChanged through one handler to
 * MeterBreakPointsChanged, so listeners hear any break-point edit from a single event. The single
 * instance is published only after all fields are assigned.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UtilsLib;

using EventHandler = System.EventHandler;


#endregion

namespace PRIRORA.RalneRen.Platform.SettingsViewer
{
    public class SystemSettingsViewer
    {
        #region "MISRA Declaration - Ours"

        /// <summary>
        /// Each entry pairs one break point's enabled flag with its level; the list is null when
        /// the options have no meter colour break points.
        /// </summary>
        private readonly TupleList<BoolSettingViewer, RealSettingViewer> m_BreakPointSettingsViewer;
        private readonly EnumSettingViewer<DeviceListSortingType> m_DanteDeviceListSortingTypeSettingViewer;
        private readonly BoolSettingViewer m_DanteIsModuleSupportedViewer;

        private readonly SampleRateSettingViewer m_DanteSampleRateSettingViewer;
        private readonly FrameRateSettingViewer m_DigitalAudioFrameRateSettingViewer;
        private readonly EnumSettingViewer<UnitsSystem> m_LinearNonLinearSettingViewer;
        private readonly BoolSettingViewer m_OfflineIoIndicationSettingViewer;
        private readonly RealSettingViewer m_OperatingLevelSettingViewer;
        private readonly LicenceViewer.LicenceViewer m_licenceViewer;
        private readonly FrameRateSettingViewer m_ReceivedTimecodeFrameRateSettingViewer;
        /// <summary>
        /// Backing delegate for MeterBreakPointsChanged, changed only through the compare-and-swap
        /// accessors.
        /// </summary>
        private EventHandler m_BreakPointsChanged;
        /// <summary>
        /// One Boolean viewer per channel name option, keyed by the option; null unless the channel
        /// name option setting is available.
        /// </summary>
        private readonly Dictionary<ChannelNameOption, BoolSettingViewer> m_channelNameOptionSettingViewerCache;
        /// <summary>
        /// Null unless alternative input channel path numbering can be used.
        /// </summary>
        private readonly EnumSettingViewer<PathNumberingScheme> m_pathNumberingSchemeViewer;
        private readonly RealSettingViewer m_speedOfSoundSettingViewer;
        private static SystemSettingsViewer sm_TheSettingsViewer;
        #endregion

        public SystemSettingsViewer()
        {
            // A second construction trips this assertion.
            PriroraAssert.Assert(sm_TheSettingsViewer == null);

            // Speed of sound, units system, operating level and Dante enabled get null defaults,
            // while the sample-rate and frame-rate viewers supply their own built-in defaults.
            m_speedOfSoundSettingViewer = new RealSettingViewer(new NetworkFunctionId("SpeedOfSound", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here), null);
            m_DanteSampleRateSettingViewer = new SampleRateSettingViewer(new NetworkFunctionId("SampleRate", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here));
            m_LinearNonLinearSettingViewer = new EnumSettingViewer<UnitsSystem>(new NetworkFunctionId("UnitsSystem", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here), null);
            // There are two frame-rate viewers, one for received timecode and one for the
            // VideoFrameRate function, and each defaults to FPS25 through FrameRateSettingViewer.
            m_ReceivedTimecodeFrameRateSettingViewer = new FrameRateSettingViewer(new NetworkFunctionId("ReceivedFrameRate", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here));
            m_DigitalAudioFrameRateSettingViewer = new FrameRateSettingViewer(new NetworkFunctionId("VideoFrameRate", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here));
            m_OperatingLevelSettingViewer = new RealSettingViewer(new NetworkFunctionId("OperatingLevel", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here), null);
            m_DanteIsModuleSupportedViewer = new BoolSettingViewer(new NetworkFunctionId("IsDanteEnabled", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here), null);
            m_licenceViewer = new LicenceViewer.LicenceViewer();
          

            if (Options.Options.HasMeterColourBreakPoints)
            {
                m_BreakPointSettingsViewer = new TupleList<BoolSettingViewer, RealSettingViewer>();

                // Break points are numbered from 1 up to and including the configured count. For
                // example, a count of 3 creates MeterBreakPoint1Enabled and MeterBreakPoint1
                // through MeterBreakPoint3Enabled and MeterBreakPoint3, while a count of 0 leaves
                // the list empty.
                for (int breakPoint = 1; breakPoint <= Options.Options.NumberOfMeterColourBreakPoints; breakPoint++)
                {
                    // Enabled flags default to false and levels default to 0.0.
                    BoolSettingViewer enabledSetting = new BoolSettingViewer(new NetworkFunctionId("MeterBreakPoint" + breakPoint + "Enabled", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here), BoolValueEventArgs.False);

                    // Both settings of a pair hook the same handler, so toggling or moving a break
                    // point raises MeterBreakPointsChanged.
                    enabledSetting.ValueChanged += WeNeedToSendBreakPoints;

                    RealSettingViewer levelSetting = new RealSettingViewer(new NetworkFunctionId("MeterBreakPoint" + breakPoint, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here), new RealValueEventArgs(0.0));

                    levelSetting.ValueChanged += WeNeedToSendBreakPoints;

                    // Adding the pair keeps the list in break-point number order, starting from 1.
                    m_BreakPointSettingsViewer.Add(enabledSetting, levelSetting);
                }
            }

            if (Options.Options.HasChannelNameOptionSetting)
            {
                m_channelNameOptionSettingViewerCache = new Dictionary<ChannelNameOption, BoolSettingViewer>();

                // One setting is created per option in priority order; every option starts enabled
                // and uses PerConsole regularity.
                foreach (ChannelNameOption option in ChannelNameOptionHelper.PriorityOrder)
                {
                    BoolSettingViewer channelNameOptionSetting = new BoolSettingViewer(new NetworkFunctionId(ChannelNameOptionHelper.GetSettingFunctionName(option), AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here),
                                                                    BoolValueEventArgs.True);

                    // The indexer assigns rather than adds, so an option listed twice in
                    // PriorityOrder keeps its last viewer instead of throwing.
                    m_channelNameOptionSettingViewerCache[option] = channelNameOptionSetting;
                }
            }

            if (Options.Options.CanUseAlternativeInputChannelPathNumbering)
            {
                m_pathNumberingSchemeViewer = new EnumSettingViewer<PathNumberingScheme>(new NetworkFunctionId("PathNumberingScheme", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here), null);
            }

            if (Options.Options.HasOfflineIoIndication)
            {
                m_OfflineIoIndicationSettingViewer = new BoolSettingViewer(new NetworkFunctionId("OfflineIoIndication", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here), null);
            }

            // Created regardless of options and with no default, unlike the option-dependent
            // viewers above.
            m_DanteDeviceListSortingTypeSettingViewer = new EnumSettingViewer<DeviceListSortingType>(new NetworkFunctionId("DanteDeviceListSorting", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here), null);

            // The instance is stored only once every field has been assigned.
            sm_TheSettingsViewer = this;
        }

        /// <summary>
        /// Asserts that the constructor has already run before returning the instance.
        /// </summary>
        public static SystemSettingsViewer TheSettingsViewer
        {
            get
            {
                SystemSettingsViewer returnMe = sm_TheSettingsViewer;

                PriroraAssert.Assert(returnMe != null);

                return returnMe;
            }
        }

        public RealSettingViewer SpeedOfSound
        {
            get
            {
                RealSettingViewer returnMe = m_speedOfSoundSettingViewer;

                PriroraAssert.Assert(returnMe != null);

                return returnMe;
            }
        }

        public SampleRateSettingViewer CurrentSampleRate
        {
            get
            {
                SampleRateSettingViewer returnMe = m_DanteSampleRateSettingViewer;

                PriroraAssert.Assert(returnMe != null);

                return returnMe;
            }
        }

        public EnumSettingViewer<UnitsSystem> CurrentUnitsSystem
        {
            get
            {
                EnumSettingViewer<UnitsSystem> returnMe = m_LinearNonLinearSettingViewer;

                PriroraAssert.Assert(returnMe != null);

                return returnMe;
            }
        }

        public FrameRateSettingViewer CurrentReceivedTimecodeFrameRate
        {
            get
            {
                FrameRateSettingViewer returnMe = m_ReceivedTimecodeFrameRateSettingViewer;

                PriroraAssert.Assert(returnMe != null);

                return returnMe;
            }
        }

        public FrameRateSettingViewer CurrentVideoFrameRate
        {
            get
            {
                FrameRateSettingViewer returnMe = m_DigitalAudioFrameRateSettingViewer;

                PriroraAssert.Assert(returnMe != null);

                return returnMe;
            }
        }

        public RealSettingViewer OperatingLevel
        {
            get
            {
                RealSettingViewer returnMe = m_OperatingLevelSettingViewer;

                PriroraAssert.Assert(returnMe != null);

                return returnMe;
            }
        }

        public BoolSettingViewer IsDanteEnabled
        {
            get
            {
                BoolSettingViewer returnMe = m_DanteIsModuleSupportedViewer;

                PriroraAssert.Assert(returnMe != null);

                return returnMe;
            }
        }

        /// <summary>
        /// Null when the options disable meter colour break points, so reading it on such a
        /// configuration trips the assertion.
        /// </summary>
        public TupleList<BoolSettingViewer,RealSettingViewer> MeterBreakPoints
        {
            get
            {
                TupleList<BoolSettingViewer, RealSettingViewer> returnMe = m_BreakPointSettingsViewer;

                PriroraAssert.Assert(returnMe != null);

                return returnMe;
            }
        }

        /// <summary>
        /// Lock-free add and remove: each accessor retries until the field still holds the snapshot
        /// it combined with or removed from.
        /// </summary>
        public event EventHandler MeterBreakPointsChanged
        {
            add
            {
                EventHandler ev;
                EventHandler newev;
                do
                {
                    ev = m_BreakPointsChanged;
                    newev = (EventHandler)System.Delegate.Combine(ev, value);
                }
                while (ev != System.Threading.Interlocked.CompareExchange(ref m_BreakPointsChanged, newev, ev));
            }
            remove
            {
                EventHandler ev;
                EventHandler newev;
                do
                {
                    ev = m_BreakPointsChanged;
                    newev = (EventHandler)System.Delegate.Remove(ev, value);
                }
                while (ev != System.Threading.Interlocked.CompareExchange(ref m_BreakPointsChanged, newev, ev));
            }
        }

        void DispatchMeterBreakPointsChanged(object sender, EventArgs e)
        {
            // Passes on the sender and args of the break-point setting that changed, so handlers
            // can tell which viewer fired.
            m_BreakPointsChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Null without the channel name option setting, so the assertion fires on such
        /// configurations.
        /// </summary>
        public Dictionary<ChannelNameOption, BoolSettingViewer> CurrentChannelNameOptions
        {
            get
            {
                var returnMe = m_channelNameOptionSettingViewerCache;

                PriroraAssert.Assert(returnMe != null);

                return returnMe;
            }
        }

        /// <summary>
        /// Unlike the accessors above, this does not assert and returns null when alternative path
        /// numbering is unavailable.
        /// </summary>
        public EnumSettingViewer<PathNumberingScheme> CurrentPathNumberingScheme
        {
            get { return m_pathNumberingSchemeViewer; }
        }

        /// <summary>
        /// Returns null, without asserting, when offline I/O indication is off.
        /// </summary>
        public BoolSettingViewer OfflineIoIndicationSettingViewer
        {
            get { return m_OfflineIoIndicationSettingViewer; }
        }

        public EnumSettingViewer<DeviceListSortingType> DanteDeviceListSorting
        {
            get { return m_DanteDeviceListSortingTypeSettingViewer; }
        }

        public LicenceViewer.LicenceViewer LicenceViewer
        {
            get
            {
                return m_licenceViewer;
            }
        }

        /// <summary>
        /// Shared by every break-point viewer; it only forwards to the dispatch method.
        /// </summary>
        void WeNeedToSendBreakPoints(object sender, EventArgs e)
        {
            DispatchMeterBreakPointsChanged(sender, e);
        }
    }
}
