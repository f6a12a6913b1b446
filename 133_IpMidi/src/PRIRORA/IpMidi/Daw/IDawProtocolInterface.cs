namespace PRIRORA.IpMidi.Daw
{
    /// <summary>
    /// Interface Daw system message identifiers
    /// </summary>
    public enum DawControlMessage
    {
        /// <summary>
        /// The order of members fixes their numeric values, so inserting or reordering members
        /// changes any value that is stored or cast to int.
        /// </summary>
        Solo,
        Cut,
        Recrdy,
        Insert,
        ChVsel,
        ChVpot,
        AutoSw,
        FaderPos,
        SelSw,
        Touched,
        Touched2,
        TcRw,
        TcFw,
        TcStop,
        TcPlay,
        TcRec,
        TcNudgeUp,
        TcNudgeDown,
        FootPlay,
        FootRec,
        JogWheel,
        TcScrub,
        TcShuttle,
        TcAud,
        TcPre,
        TcIn,
        TcOut,
        TcPost,
        TcRtz,
        TcEnd,
        TcLoop,
        TcPunch,
        TcOnLine,
        CsZoom,
        TcCycle,
        TcDrop,
        TcReplace,
        TcClick,
        TcSolo,
        CursorMode,
        CursorUp,
        CursorDown,
        CursorLeft,
        CursorRight,
        KpEnter,
        KpCopy,
        KpClr,
        KpEQ,
        KpSlash,
        KpAsterix,
        KpMinus,
        KpPlus,
        KpPoint,
        Kp0,
        Kp1,
        Kp2,
        Kp3,
        Kp4,
        Kp5,
        Kp6,
        Kp7,
        Kp8,
        Kp9,
        AssignTrack,
        AssignSend,
        AssignPanSur,
        AssignPlugin,
        AssignEQ,
        AssignInst,
        BanksBankLeft,
        BanksBankRight,
        BanksChanLeft,
        BanksChanRight,
        GlobalView,
        NameVal,
        SmpteBeats,
        F1,
        F2,
        F3,
        F4,
        F5,
        F6,
        F7,
        F8,
        ViewMidiTracks,
        ViewInputs,
        ViewAudioTracks,
        ViewAudioInst,
        ViewAux,
        ViewBusses,
        ViewOutputs,
        ViewUser,
        Group,
        Save,
        Undo,
        Cancel,
        Enter,
        Marker,
        Nudge,
        UserA,
        UserB,
        ConnectionQuery,
        Null,
        ActiveSensing,
        MetersLeft,
        MetersRight,
        FaderMsb,
        FaderLsb,
        Select,
        AutoMode,
        ChName,
        ChScrib,
        WsEdit,
        WsMix,
        WsMem,
        WsTrans,
        WsStatus,
        WsAlt,
        CsRdyall,
        CsSuspend,
        CsDefault,
        CsBypass,
        CsMute,
        CsAssign,
        CsOutput,
        CsInput,
        CsPan,
        CsChand,
        CsChanu,
        CsBanku,
        CsBankd,
        CsSendA,
        CsSendB,
        CsSendC,
        CsSendD,
        CsSendE,
        AsSel1,
        AsSel2,
        AsSel3,
        AsSel4,
        AsCompare,
        AsBypass,
        AsAssign,
        EdCtrl,
        EdShift,
        EdMode,
        EdUndo,
        EdAlt,
        EdOption,
        EdTool,
        EdSave,
        EdPaste,
        EdCut,
        EdCapture,
        EdDelete,
        EdCopy,
        EdSeper,
        StPhase,
        StMonitor,
        StAuto,
        StSuspend,
        StCreate,
        StGroup,
        AmTrim,
        AmLatch,
        AmRead,
        AmOff,
        AmWrite,
        AmTouch,
        AePlugin,
        AePan,
        AeFader,
        AeSendmute,
        AeSend,
        AeMute,
        SiTimecode,
        SiSamples,
        SiBarbeat,
        SiRudesolo,
        EaAudition,
        EaPre,
        EaIn,
        EaOut,
        EaPost,
        CsLabel1,
        CsLabel2,
        CsLabel3,
        CsLabel4,
        CsLabel5,
        CsLabel6,
        CsLabel7,
        CsLabel8,
        Timecode,
        DspKnob1,
        DspKnob2,
        DspKnob3,
        DspKnob4,
        AsUkn1,
        AsUkn2,
        AsUkn3,
        AsUkn4,
        AsUkn5,
        CurScrub,
        MeterPeakHoldLeft,
        MeterPeakHoldRight,
        PlayBup,
        CentreScrib,
        MeterOverloadLeft,
        MeterOverloadRight,
        ChVpotLed,
        DspKnob1Led,
        DspKnob2Led,
        DspKnob3Led,
        DspKnob4Led,
        CsClick,
        CsCycle,
        CsDrop,
        CsReplace,
        CsEnter,
        CsCancel,
        CsMarker,
        CsNudge,
        CsSolo,
        CsNameValue,
        CsGlobal,
        CsFlip,
        CsAuxDisp,
        MasterFaderLsb,
        MasterFaderMsb,
        MidiVol,
        Invalid,
        ToStart,
        ToEnd,
        Fill,
        Prev,
        Next,
        FaderToZero,
        Fader,
        FaderTouched,
        TouchedLed,
        FaderTouchedLed,
        Clip,
        FaderClip
    }
}

namespace PRIRORA.IpMidi.Daw
{
    /// <summary>
    /// Receives actions decoded from incoming DAW messages; portChan is the decoded strip number,
    /// not the raw MIDI channel.
    /// </summary>
    public interface IDawActionHandler
    {
        void ExecuteAction(DawControlMessage msg, int portChan, DawControlValue value);
    }

    /// <summary>
    /// Links a controller to its current protocol handler and connection manager; both are
    /// settable, so the handler in use can be swapped.
    /// </summary>
    public interface IDawControlInterface
    {
        DawProtocolHandler DawProtocolHandler { get; set; }
        DawControlProtocolConnectionManager DawControlProtocolConnectionManager { get; set; }
    }
}

namespace PRIRORA.IpMidi.Midi
{
    using static IpMidi.MidiTimecode.QuarterFrameMessages;

    /// <summary>
    /// Channel voice members hold the status byte with the channel nibble at zero; the MIDI channel
    /// is ORed into the low four bits, so 0x90 on channel 2 becomes 0x92.
    /// </summary>
    public enum MidiMsgId
    {
        /// <summary> NoteOff(Array<int, int>(2)) = { note, veolocity }; </summary>
        NoteOff = 0x80,
        /// <summary> NoteOn(Array<int, int>(2))  = { note, veolocity }; </summary>
        NoteOn = 0x90,
        /// <summary> AfterTouch(Array<int, int>(2))  = { note, pressure }; </summary>
        AfterTouch = 0xa0,
        /// <summary> Controller(Array<int, int>(2))  = { controller, value }; </summary>
        Controller = 0xb0,
        /// <summary> ProgramChange(int) = { program }; </summary>
        ProgramChange = 0xc0,
        /// <summary> ChannelPressure(int) = { value }; </summary>
        ChannelPressure = 0xd0,
        /// <summary> PitchWheel(Array<int, int>(2))  = { lsb, msb }; </summary>
        PitchWheel = 0xe0,
        /// <summary> QuarterFrame(byte[])  = message bytes (basically any messages that are F1 based);</summary>
        QuarterFrame = 0xF1,
        /// <summary> Sysex(int[])  = message bytes excluding f0 and f7;</summary>
        Sysex = 0xf0,

        /// <summary> SystemReset = 0xff;</summary>
        SystemReset = 0xff,

        /// <summary> PriroraTxDelay  = 0 - 65535;</summary>
        PriroraTxDelay = 0xFFFF,
    }

    /// <summary>
    /// Sorts incoming system exclusive messages, with Unset meaning no category has been assigned
    /// yet.
    /// </summary>
    public enum SysexType
    {
        RealtimeSysex,
        PriroraSysex,
        DawSysex,
        Unset,
    }
}

namespace PRIRORA.IpMidi.MidiTimecode
{
    /// <summary>
    /// Quarter frame message operation type based on provided value
    /// </summary>
    enum QuarterFrameMessages
    {
        /// <summary> Least significant frame value </summary>
        FrameNumberLsb = 0x0,
        /// <summary> Most significant frame value, and therefore frame rate </summary>
        FrameNumberMsb = 0x1,
        /// <summary> Least significant seconds value </summary>
        SecondLsb = 0x2,
        /// <summary> Most significant seconds value </summary>
        SecondMsb = 0x3,
        /// <summary> Least significant minutes value </summary>
        MinuteLsb = 0x4,
        /// <summary> Most significant minutes value </summary>
        MinuteMsb = 0x5,
        /// <summary> Least significant hours value </summary>
        HourLsb = 0x6,
        /// <summary> Most significant hours value </summary>
        RateAndHourMsb = 0x7,
    }
};
