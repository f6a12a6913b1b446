/*
 * Names every control, button, display and status message that passes between a control surface
 * and the DAW, and serves as the key type in maps that pair each message with a MIDI code. No
 * member sets an explicit value, so each member's number is its position counting from zero, which
 * is why the order of declaration matters.
 */
namespace PRIRORA.DawControl
{
	/// <summary>Decodes messages to/from the Daw.</summary>
	/// @warning Do not add new entries to the middle of this enum, since that would break existing control surface code!
	public enum DawControlMessage
	{
		/// <summary>State of solo switch.</summary>
		Solo,

		/// <summary>Daw toggle mute button.</summary>
		Cut,

		/// <summary>Enable record-arm on current track.</summary>
		RecReady,

		/// <summary>Insert button.</summary>
		Insert,

		/// <summary>
		/// With no explicit values, ChVSel gets 4: Solo is 0, Cut 1, RecReady 2 and Insert 3.
		/// </summary>
		ChVSel,

		ChVPot,

		/// <summary>Automation switch status.</summary>
		AutoSw,

		/// <summary>Track select</summary>
		Select,

		/// <summary>Fader touch status.</summary>
		Touched,

		/// <summary>Master fader touch status.</summary>
		MasterFaderTouched,

		/// <summary>
		/// Blank lines and shared lines do not group members or leave gaps, so the count runs on
		/// unbroken; TcRw is 10 because ten members precede it.
		/// </summary>
		TcRw,
		TcFw,

		TcStop,
		TcPlay,
		TcRec,

		TcNudgeRight,

		TcNudgeLeft,

		FootPlay,
		FootRec,

		FootUserA,

		FootUserB,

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
		KpClr,

		KpEquals,
		KpSlash,
		KpAsterisk,
		KpMinus,
		KpPlus,
		KpPoint,

		/// <summary>
		/// Kp0 through Kp9 take consecutive values 52 to 61, so Kp0 plus a digit d gives that
		/// digit's member only while this block stays contiguous and in order.
		/// </summary>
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
		AssignInsertBypass,

		AssignRouting,

		AssignIO,

		AssignDevice,

		AssignFxSends,
		AssignIFxInserts,

		AssignStrip,

		AssignSendsFxIFx1stInsert,

		AssignVstInstruments,

		AssignMasterInsert,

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

		ViewFxChannels,
		ViewRemoteBanks,

		ViewProject,
		ViewMixer,
		ViewArrSs,
		ViewTrackClip,

		ViewBrowser,

		ViewDetail,

		Group,

		Cancel,
		Enter,

		Marker,
		Nudge,

		ConnectionQuery,
		QueryResponseOk,
		QueryResponseError,

		FirmwareVersionReply,
		ActiveSensing,

		MetersLeft,
		MetersRight,

		FaderMsb,
		FaderLsb,

		AutoMode,

		ChName,
		ChScrib,

		WsEdit,
		WsMix,
		WsMem,
		WsTrans,
		WsStatus,
		WsAlt,

		CsRdyAll,
		CsSuspend,
		CsDefault,
		CsBypass,
		CsMute,
		CsAssign,

		CsOutput,
		CsInput,
		CsPan,

		CsSendA,
		CsSendB,
		CsSendC,
		CsSendD,
		CsSendE,

		PluginInsertParam,
		PluginVPot1,
		PluginVPot2,
		PluginVPot3,
		PluginVPot4,
		PluginScrollVPot,

		PluginVPotLed1,
		PluginVPotLed2,
		PluginVPotLed3,
		PluginVPotLed4,

		PluginSel1,
		PluginSel2,
		PluginSel3,
		PluginSel4,

		PluginCompare,

		PluginBypass,
		PluginAssign,

		PluginUnknown1,
		PluginUnknown2,
		PluginUnknown3,
		PluginUnknown4,

		EdCtrl,
		EdShift,
		EdMode,

		EdUndo,
		Redo,
		EdAlt,
		EdOption,
		EdTool,

		EdSave,
		EdPaste,
		EdCut,
		EdCapture,

		EdDelete,
		EdCopy,
		EdSeparate,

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
		DoublePressAmRead,

		AePlugin,
		AePan,
		AeFader,
		AeSendMute,
		AeSend,
		AeMute,

		SiTimecode,
		SiFeetFrames,
		SiBarBeats,
		SiRudeSolo,

		CsLabel1,
		CsLabel2,
		CsLabel3,
		CsLabel4,
		CsLabel5,
		CsLabel6,
		CsLabel7,
		CsLabel8,

		Timecode,

		MeterPeakHoldLeft,
		MeterPeakHoldRight,

		CentreScribble,

		MeterOverloadLeft,
		MeterOverloadRight,

		ChVPotLed,

		RelayClick,

		CsFlip,
		CsAuxDisp,

		ToStart,
		ToEnd,
		Fill,
		Prev,
		Next,
		GotoMarker1,

		FaderToZero,

		Fader,
		MasterFader,
		McuUnknown1,
		McuExtControl,
		ClearSolos,
		ClearMutes,
		RecRdyAll,
		SelectAll,
		AllFaderToZero,
		SelFadersToZero,
		ClearAllMeterOverloads,
		DisarmAllTracks,
		VSelectSetDefault,
		Swap,
		PageParameterGroupLeft,
		PageParameterGroupRight,
		ReturnTracks,

		/// <summary>
		/// Although they are written on one line, these eight members still take consecutive values
		/// in the order written.
		/// </summary>
		FaderBank1, FaderBank2, FaderBank3, FaderBank4, FaderBank5, FaderBank6, FaderBank7, FaderBank8,

		Revert,
		Bta,
		Draw,
		Motors,
		SoloDefeat,
		AddLocator,
		LeftLocator,
		RightLocator,
		Follow,
		Punch,
		PunchIn,
		PunchOut,
		AutoPunch,
		SoloClear,
		LaunchClip,
		LaunchScene,
		PreviousDevice,
		NextDevice,

		// Studio One
		DawOffline,
		/// <summary>
		/// The members after the Studio One comment follow NextDevice without a gap, so their
		/// values continue the same count.
		/// </summary>
		MixerTimeline,
		SpillMain,
		ShowCues,
		ShowSends,
		ShowAuxGroups,
		ShowAuxBusses,
		ShowMixGroups,
		ShowMixBusses,
		ShowEqStriptools,
		ShowDynStriptools,
		ShowMicPreSection,

		/// <summary>
		/// Null is declared last, so each member appended above it raises Null's number by one, and
		/// code that relies on Null's numeric value sees it change with every addition.
		/// </summary>
		Null
	}
}
