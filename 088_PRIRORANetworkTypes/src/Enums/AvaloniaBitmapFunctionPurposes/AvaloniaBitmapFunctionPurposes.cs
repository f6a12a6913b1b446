/*
 * Declares four enums whose members take implicit values, starting at 0 and rising by one in the
 * order they are written. The main one lists label bitmap purposes; the others cover logo bitmaps,
 * miscellaneous bitmaps and processing routing order options. Because each value comes only from
 * its position, inserting, removing or reordering a member renumbers every member after it, and
 * any value stored or sent as a number would then shift.
 */
namespace PRIRORA.NetworkTypes.Enums.AvaloniaBitmapFunctionPurposes
{
    /// <summary>
    /// Members follow a positional pattern: the sixteen stereo returns are consecutive, and then
    /// each track has a SmallFader, LargeFader, EFX triple, so TrackN's SmallFader has the value 22
    /// + 3 × (N − 1). That gives 22 for track 1 and 67 for track 16.
    /// </summary>
    public enum LabelBitmapPurpose
    {
        /// <summary>
        /// Being first, NotSet is 0, which is also the value of a default-initialised field of this
        /// type.
        /// </summary>
        NotSet,
        ChanLabelStandard,

        Phase,
        Phantom,
        TrackIndicatorSource,
        TrackIndicatorPan,
        /// <summary>
        /// The six members before this one take 0 to 5, so Track01StereoReturn is 6 and
        /// Track16StereoReturn is 21.
        /// </summary>
        Track01StereoReturn,
        Track02StereoReturn,
        Track03StereoReturn,
        Track04StereoReturn,
        Track05StereoReturn,
        Track06StereoReturn,
        Track07StereoReturn,
        Track08StereoReturn,
        Track09StereoReturn,
        Track10StereoReturn,
        Track11StereoReturn,
        Track12StereoReturn,
        Track13StereoReturn,
        Track14StereoReturn,
        Track15StereoReturn,
        Track16StereoReturn,

        Track01SmallFader,
        Track01LargeFader,
        Track01EFX,

        Track02SmallFader,
        Track02LargeFader,
        Track02EFX,

        Track03SmallFader,
        Track03LargeFader,
        Track03EFX,

        Track04SmallFader,
        Track04LargeFader,
        Track04EFX,

        Track05SmallFader,
        Track05LargeFader,
        Track05EFX,

        Track06SmallFader,
        Track06LargeFader,
        Track06EFX,

        Track07SmallFader,
        Track07LargeFader,
        Track07EFX,

        Track08SmallFader,
        Track08LargeFader,
        Track08EFX,

        Track09SmallFader,
        Track09LargeFader,
        Track09EFX,

        Track10SmallFader,
        Track10LargeFader,
        Track10EFX,

        Track11SmallFader,
        Track11LargeFader,
        Track11EFX,

        Track12SmallFader,
        Track12LargeFader,
        Track12EFX,

        Track13SmallFader,
        Track13LargeFader,
        Track13EFX,

        Track14SmallFader,
        Track14LargeFader,
        Track14EFX,

        Track15SmallFader,
        Track15LargeFader,
        Track15EFX,

        Track16SmallFader,
        Track16LargeFader,
        Track16EFX,

        /// <summary>
        /// The main bus pairs put LargeFader before SmallFader, the reverse of the track triples,
        /// so MainBusALargeFader is 70 and MainBusASmallFader is 71.
        /// </summary>
        MainBusALargeFader,
        MainBusASmallFader,

        MainBusBLargeFader,
        MainBusBSmallFader,

        MainBusCLargeFader,
        MainBusCSmallFader,

        MainBusDLargeFader,
        MainBusDSmallFader,

        /// <summary>
        /// Aux01 through Aux10 run consecutively from 78 to 87.
        /// </summary>
        Aux01,
        Aux02,
        Aux03,
        Aux04,
        Aux05,
        Aux06,
        Aux07,
        Aux08,
        Aux09,
        Aux10,

        LargeFaderMeterScaleOn,
        LargeFaderMeterScaleOff,

        SmallFaderMeterScaleOn,
        SmallFaderMeterScaleOff,

        OverOffMeterIndication,
        OverOnMeterIndication,

        SelectOnFocusTitle,
        SelectOnFocusName,
        SelectOnFocusNameOverLoaded,

        DEqScale,

        LedThresholdOff,
        LedThresholdOn,

        LedOverloadOff,
        LedOverloadOn,

        /// <summary>
        /// On/Off order is not the same across these pairs: the Led pairs above put Off first,
        /// while the Left and Right overload pairs put On first, so the lower value of a pair does
        /// not consistently mean Off.
        /// </summary>
        LeftOverloadOn,
        LeftOverloadOff,
        RightOverloadOn,
        RightOverloadOff,

        LeftOverloadOnWithBorders,
        LeftOverloadOffWithBorders,
        RightOverloadOnWithBorders,
        RightOverloadOffWithBorders,

        CentreOverOffCompactMeterIndication,
        CentreOverOnCompactMeterIndication,
        CentreOverOffMeterIndication,
        CentreOverOnMeterIndication,

        CentreMainBusContainerTitle,
        CentreMainBusContainerName,
        CentreMainBusContainerNameOverLoaded,
        CentreTopAreaScale,
        CentreTopAreaShrunkScale,

        CentreMainAuxMonoTitle,
        CentreMainAuxStereoTitle,
        CentreMainAuxMonoContainerName,
        CentreMainAuxStereoContainerName,
        CentreMainAuxMonoOvContainerName,
        CentreMainAuxStereoOvContainerName,

        CentreStereoTrackTitle,

        CentreBottomAreaScale,
        CentreBottomAreaShrunkScale,

        CentreMainStereoGrpContainerName,
        CentreMainStereoGrpOvContainerName,

        CentreMainTrackBusContainerName,
        CentreMainTrackBusOvContainerName,

        CentreMonitorTitle,
        CentreMonitorContainerName,
        CentreMonitorOvContainerName,

        CentreFoldbackTitle,
        CentreFoldbackContainerName,
        CentreFoldbackOvContainerName,

        /// <summary>
        /// The numeric suffixes are not in ascending order by position: MeterScale648 comes before
        /// MeterScale352.
        /// </summary>
        MeterScale254,
        MeterScale276,
        MeterScale302,
        MeterScale648,
        MeterScale352,

        LimeLedLabel,
        RedLedLabel,

        MasterBusDetailFaderDefaultScale,
        MasterBusDetailFaderExtendedScale,
        MasterBusOverLoadLeft,
        MasterBusOverLoadRight,

        AuxLeader12Indicator,
        AuxLeader34Indicator,
        AuxLeader56Indicator,
        AuxLeader78Indicator,
        AuxLeader910Indicator,

        /// <summary>
        /// These sixteen members are consecutive, so the Nth one equals BusLeader1MeterOverload
        /// plus N − 1.
        /// </summary>
        BusLeader1MeterOverload,
        BusLeader2MeterOverload,
        BusLeader3MeterOverload,
        BusLeader4MeterOverload,
        BusLeader5MeterOverload,
        BusLeader6MeterOverload,
        BusLeader7MeterOverload,
        BusLeader8MeterOverload,
        BusLeader9MeterOverload,
        BusLeader10MeterOverload,
        BusLeader11MeterOverload,
        BusLeader12MeterOverload,
        BusLeader13MeterOverload,
        BusLeader14MeterOverload,
        BusLeader15MeterOverload,
        BusLeader16MeterOverload,

        OscillatorOn,
        MonitorCut,
        MonitorCutLeft,
        MonitorCutRight,
        MonitorMono,

        SoloEnabled,

        ErrorNotificationAlert,
        WarningNotificationAlert,

        ImmersiveAudioOn,
        ImmersiveAudioOnCut,
        MsgCentreDefault,
        MsgCentreDefaultAcknowledged,
        MsgCentreUnSet,
        MsgCentreWarning,
        MsgCentreWarningAcknowledged,
        MsgCentreError,
        MsgCentreErrorAcknowledged,
        MsgCentrePersistent,
        MsgCentreDebug,
        MsgCentreDebugAcknowledged,
        MsgCentreDebugError
    }

    /// <summary>
    /// There is no unset member, so the default value of this type is PriroraLogo (0).
    /// </summary>
    public enum LogoBitmapPurpose
    {
        PriroraLogo,
        Session,
        Setup,
        Control
    }

    /// <summary>
    /// There is no unset member here either; the default value is LinkDark (0).
    /// </summary>
    public enum MiscellaneousBitmapPurpose
    {
        LinkDark,
        LinkLight,
        BlackMeterNeedle,
        BlueMeterNeedle,
        CentreControl,
        CentreFader,
        ChannelFader
    }

    /// <summary>
    /// NotSet is 0 and is the default; the other six run from MonInput (1) to Fader (6).
    /// </summary>
    public enum ProcessingRoutingOrderOption
    {
        NotSet,
        MonInput,
        ChanInputMic,
        ChanInputLine,
        TrackBus,
        DirectOut,
        Fader
    }
}
